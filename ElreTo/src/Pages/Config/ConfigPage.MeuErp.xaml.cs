/*
 * Looks up a company in the ERP web service, by API code if one was typed or else by CNPJ/CPF plus
 * the account email. Replies of FALHA, NAO_ENCONTRADO, UNAUTHORIZED or empty hide the loading
 * indicator, show an error and stop. Otherwise the JSON is parsed, and the license serial is
 * posted as a QR code under the resolved API code. The local SalvarMeuErp then copies the company
 * fields into the page on the main thread, using the empresa and codigoAPI it captures.
 */
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Utils;
using ElreTo.WS;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace ElreTo.Pages.Config
{
    public partial class ConfigPage : ContentPage
    {
        private async void BtnMeuErp_Click(object sender, EventArgs e)
        {
            // Trimming makes a code of only spaces count as empty, so the lookup falls back to
            // CNPJ/CPF; a null Text stays null, which IsNullOrEmpty also treats as empty.
            string codigoAPI = this.etrCodigoAPI.Text?.Trim();

            string cnpjCpf = this.etrCnpjCpf.Text?.Trim();

            // The email is used only by the CNPJ/CPF query; with no account email, an empty
            // parameter is sent.
            string email = Account.GetEmail() ?? string.Empty;

            string empresaJson = string.Empty;

            string result = string.Empty;

            JObject empresa = null;

            if (!string.IsNullOrEmpty(codigoAPI))
            {
                // EscapeDataString keeps characters such as & or = in the code from breaking the
                // query string.
                empresaJson = await new ServiceWrapper(ConfigSistema, "").GetMeuERp($"/empresa/v1/codigoapi?CodigoAPI={Uri.EscapeDataString(codigoAPI)}");
                // An empty reply means the download failed, and the string UNAUTHORIZED means the
                // credentials were refused. FALHA and NAO_ENCONTRADO, which are not JSON, count as
                // a failed download. Both paths hide the loading indicator before the
                // message and stop.
                if (string.IsNullOrEmpty(empresaJson) || "FALHA".Equals(empresaJson) || "NAO_ENCONTRADO".Equals(empresaJson))
                {
                    await MensagemHelper.OcultarLoading();

                    await MensagemHelper.ExibirMensagem(this, "Não foi possível baixar os dados da empresa, tente novamente mais tarde.", "Falha ao baixar empresa!", "Ok", "", AlertLevel.Error);
                    
                    return;
                }
                else if ("UNAUTHORIZED".Equals(empresaJson))
                {
                    await MensagemHelper.OcultarLoading();

                    await MensagemHelper.ExibirMensagem(this, "Verifique se o código da API é válido e tente novamente.", "Falha na autenticação!", "Ok", "", AlertLevel.Error);

                    return;
                }
                else
                    empresa = JObject.Parse(empresaJson);
            }
            else
            {
                empresaJson = await new ServiceWrapper(ConfigSistema, "").GetMeuERp($"/empresa/v1/cnpjcpf?CnpjCpf={Uri.EscapeDataString(cnpjCpf ?? string.Empty)}&Email={Uri.EscapeDataString(email)}");
                // Same reply checks as in the API-code branch.
                if (string.IsNullOrEmpty(empresaJson) || "FALHA".Equals(empresaJson) || "NAO_ENCONTRADO".Equals(empresaJson))
                {
                    await MensagemHelper.OcultarLoading();

                    await MensagemHelper.ExibirMensagem(this, "Não foi possível baixar os dados da empresa, tente novamente mais tarde.", "Falha ao baixar empresa!", "Ok", "", AlertLevel.Error);

                    return;
                }
                else if ("UNAUTHORIZED".Equals(empresaJson))
                {
                    await MensagemHelper.OcultarLoading();

                    await MensagemHelper.ExibirMensagem(this, "Verifique se o código da API é válido e tente novamente.", "Falha na autenticação!", "Ok", "", AlertLevel.Error);

                    return;
                }
                else
                {
                    empresa = JObject.Parse(empresaJson);

                    // The code returned by the server replaces the empty one, so the license post
                    // below is sent under it.
                    codigoAPI = empresa["codigoAPI"].Value<string>();

                    Device.BeginInvokeOnMainThread(() => this.etrCodigoAPI.Text = codigoAPI);
                }
            }


            // The serial is wrapped as {"QRCode": serial} and posted with the resolved API code.
            result = await new ServiceWrapper(ConfigSistema, codigoAPI).PostMeuErp("/licenca/qrcode/v1", (JObject.FromObject(new { QRCode = LicencaModel.GetSerial() })).ToString());

            // Page fields are set through the main thread because the awaits above may resume on
            // another thread.
            Device.BeginInvokeOnMainThread(async () => await SalvarMeuErp());

            async Task SalvarMeuErp()
            {
                // The page keeps the CNPJ/CPF as the server returns it, not as typed, and the
                // entry is overwritten with it below.
                this.CnpjCpf = empresa["cnpjCpf"].Value<string>();

                this.IdOrganizacao = empresa["idOrganizacao"].Value<int>();

                this.IdEmpresa = empresa["idEmpresa"].Value<int>();

                this.CodigoAPI = codigoAPI;
                                                
                this.etrCnpjCpf.Text = CnpjCpf;

                this.etrFantasia.Text = empresa["fantasia"].Value<string>();

                this.etrRazaoSocial.Text = empresa["razaoSocial"].Value<string>();

                // The loading indicator is hidden only after every field is filled.
                await MensagemHelper.OcultarLoading();
            }
        }
    }
}

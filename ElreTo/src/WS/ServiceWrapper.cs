using ElreTo.Models;
using ElreTo.Utils;
using ElreTo.Utils.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElreTo.WS
{
    /// <summary>
    /// Chamadas ao servidor da empresa: o web service da integração tipo 1 (no host configurado) e a API do ERP
    /// da integração tipo 2 (em Definicao.UrlMeuErp, com o código da API da empresa no cabeçalho).
    /// Os métodos de texto devolvem o corpo da resposta, ou o marcador que os chamadores testam: vazio numa
    /// falha de conexão, NAO_ENCONTRADO (404), UNAUTHORIZED (401) e FALHA (outro status de erro).
    /// </summary>
    public class ServiceWrapper
    {
        private readonly string codigoApi;

        /// <summary>
        /// O host vem em cada chamada; das configurações nada mais é preciso.
        /// </summary>
        public ServiceWrapper(ConfigSistemaModel configSistema, string codigoApi)
        {
            this.codigoApi = codigoApi;
        }

        public Task<string> Get(string host, string caminho) => Enviar(HttpMethod.Get, Url(host, caminho), null);

        /// <summary>
        /// Sem corpo: os parâmetros vão na query.
        /// </summary>
        public Task<string> Post(string host, string caminho) => Enviar(HttpMethod.Post, Url(host, caminho), string.Empty);

        public Task<string> PostUsingMercadoria(string host, string caminho, IList<MercadoriaInventario> lista) => Enviar(HttpMethod.Post, Url(host, caminho), JsonConvert.SerializeObject(lista));

        public Task<string> PostUsingEtiqueta(string host, string caminho, List<MercadoriaAuditoria> lista) => Enviar(HttpMethod.Post, Url(host, caminho), JsonConvert.SerializeObject(lista));

        public Task<string> GetMeuERp(string caminho) => Enviar(HttpMethod.Get, Url(Definicao.UrlMeuErp, caminho), null);

        public Task<string> PostMeuErp(string caminho, string json) => Enviar(HttpMethod.Post, Url(Definicao.UrlMeuErp, caminho), json);

        /// <summary>
        /// Devolve a resposta inteira, o chamador testa o status. Os parâmetros vêm em pares nome, valor.
        /// Sem host, vai à API do ERP. Uma falha de conexão vira 503.
        /// </summary>
        public async Task<HttpResponseMessage> GetNoCrypt(string host, string caminho, string[] parametros)
        {
            string query = string.Join("&", Enumerable.Range(0, parametros.Length / 2).Select(i => $"{Uri.EscapeDataString(parametros[2 * i])}={Uri.EscapeDataString(parametros[2 * i + 1] ?? string.Empty)}"));
            string url = Url(string.IsNullOrEmpty(host) ? Definicao.UrlMeuErp : host, caminho) + "?" + query;
            try
            {
                using (var cliente = CriarCliente())
                {
                    return await cliente.GetAsync(url);
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(ServiceWrapper), $"GetNoCrypt {url} -> {ex.Message}");
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
        }

        private async Task<string> Enviar(HttpMethod metodo, string url, string json)
        {
            try
            {
                using (var cliente = CriarCliente())
                using (var requisicao = new HttpRequestMessage(metodo, url))
                {
                    if (!string.IsNullOrEmpty(codigoApi))
                        requisicao.Headers.Add(Definicao.CODIGO_INTEGRACAO_API, codigoApi);
                    if (json != null)
                        requisicao.Content = new StringContent(json, Encoding.UTF8, "application/json");

                    using (var resposta = await cliente.SendAsync(requisicao))
                    {
                        if (resposta.IsSuccessStatusCode)
                            return await resposta.Content.ReadAsStringAsync();

                        Logger.Warning(nameof(ServiceWrapper), $"{metodo} {url} -> {(int)resposta.StatusCode}");
                        return resposta.StatusCode == HttpStatusCode.NotFound ? "NAO_ENCONTRADO" : resposta.StatusCode == HttpStatusCode.Unauthorized ? "UNAUTHORIZED" : "FALHA";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(ServiceWrapper), $"{metodo} {url} -> {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// O handler vem da plataforma; sem ela registrada, um comum.
        /// </summary>
        private static HttpClient CriarCliente() => new HttpClient(DependencyService.Get<IHttpClientHandler>()?.GetInsecureHandler() ?? new HttpClientHandler());

        /// <summary>
        /// Host digitado sem esquema ("localhost:5080") recebe http://.
        /// </summary>
        private static string Url(string host, string caminho)
        {
            host = host?.Trim() ?? string.Empty;
            if (!host.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !host.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                host = "http://" + host;
            return host.TrimEnd('/') + caminho;
        }
    }
}

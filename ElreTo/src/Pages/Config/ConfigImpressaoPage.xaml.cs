/*
 * Settings page for a printer. The constructor fills the form from ConfigImpressoraModel.Get().
 * The test button connects by the typed name and prints sample lines sized by the current field
 * values, without saving anything. The save button parses the four counts and writes the model
 * back only if all of them parse. A popup with two options sets the print flag, and both the back
 * button and the hardware back press pop the page.
 */
using System.Collections.Generic;
using ElreTo.Pages.Comum;
using ElreTo.Utils;
using ElreTo.Utils.Interfaces;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElreTo.Models;
using System;

namespace ElreTo.Pages.Config
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ConfigImpressaoPage : ContentPage
  {
    public ConfigImpressaoPage()
    {

      Utils.Logger.AberturaPagina(GetType().Name);

      InitializeComponent();
      ConfigImpressoraModel conf = ConfigImpressoraModel.Get();
      // Only the stored value "T" shows "Sim"; any other value, null included, shows "Não".
      PckImprimir.Text = "T".Equals(conf.FlagImprimir) ? "Sim" : "Não";
      EtrNomeImpressora.Text = conf.Nome;
      // A negative stored count counts as unset and gets a default, so LinhasNormal -1 shows "32";
      // zero is shown as is.
      EtrTamanhoAvancoCabecalho.Text = conf.LinhasAvancoCabecalho < 0 ? "10" : conf.LinhasAvancoCabecalho.ToString();
      EtrTamanhoAvancoRodape.Text = conf.LinhasAvancoRodape < 0 ? "10" : conf.LinhasAvancoRodape.ToString();
      EtrTamanhoLinhaNormal.Text = conf.LinhasNormal < 0 ? "32" : conf.LinhasNormal.ToString();
      EtrTamanhoLinhaExpandido.Text = conf.LinhasExpandido < 0 ? "16" : conf.LinhasExpandido.ToString();
    }

    private void BtnTestar_Clicked(object sender, System.EventArgs e) {

      IImpressora impressora = null;
      try
      {
        // Both counts are parsed before the printer object exists, so bad text here reaches the
        // catch with impressora still null and no disconnect is tried.
        int avancoCabecalho = Convert.ToInt32(EtrTamanhoAvancoCabecalho.Text);
        int avancoRodape = Convert.ToInt32(EtrTamanhoAvancoRodape.Text);

        impressora = new ImpressoraEscPos(EtrNomeImpressora.Text);
        impressora.Conectar();
        impressora.ImprimirTextoNormal("Tamanho avanco cabecalho:");
        // Counts of zero or less print no blank lines.
        for(; avancoCabecalho > 0; avancoCabecalho--) {
          impressora.AvancarLinha();
        }
        impressora.ImprimirTextoGrande("Texto expandido:");
        // Prints exactly as many 'E's as the expanded width, so 16 gives a 16-character line.
        impressora.ImprimirTextoGrande(new string('E', Convert.ToInt32(EtrTamanhoLinhaExpandido.Text)));
        impressora.ImprimirTextoNormal("Texto normal:");
        impressora.ImprimirTextoNormal(new string('N', Convert.ToInt32(EtrTamanhoLinhaNormal.Text)));
        impressora.ImprimirTextoNormal("Cod Barras:");
        impressora.ImprimirCode128("7890000000001");
        impressora.ImprimirTextoNormal("7890000000001");
        impressora.ImprimirTextoNormal("Tamanho avanco rodape:");
        // One advance comes before the loop, so a footer count of 10 prints 11 line advances after
        // the label.
        impressora.AvancarLinha();
        for(; avancoRodape > 0; avancoRodape--) {
          impressora.AvancarLinha();
        }
        impressora.Desconectar();
      }
      catch (Exception ex)
      {
        // Empty or non-numeric text, or a negative size: the connection, if open, is closed.
        Logger.Erro(ex, this, ex.Message);
        impressora?.Desconectar();
        MensagemHelper.ExibirMensagem(this, MensagemHelper.TAMANHOS_INVALIDOS, MensagemHelper.TITULO_FALHA_CONFIGURACAO, "Ok", "", AlertLevel.Warning);
      }
    }

    private async void BtnSalvar_Clicked(object sender, EventArgs e) {

      // The loaded model is changed in place; if parsing fails partway, the changed fields stay
      // only in memory because the method returns before any write.
      ConfigImpressoraModel m = ConfigImpressoraModel.Get();

      // Apply form values
      m.Nome = EtrNomeImpressora.Text;
      m.FlagImprimir = PckImprimir.Text == "Sim" ? "T" : "F";
      try
      {
        m.LinhasNormal = Convert.ToInt32(EtrTamanhoLinhaNormal.Text);
        m.LinhasExpandido = Convert.ToInt32(EtrTamanhoLinhaExpandido.Text);
        m.LinhasAvancoCabecalho = Convert.ToInt32(EtrTamanhoAvancoCabecalho.Text);
        m.LinhasAvancoRodape = Convert.ToInt32(EtrTamanhoAvancoRodape.Text);
      }
      catch (Exception)
      {
        // Empty or non-numeric text: nothing is saved.
        await MensagemHelper.ExibirMensagem(this, MensagemHelper.TAMANHOS_INVALIDOS, MensagemHelper.TITULO_FALHA_CONFIGURACAO, "Ok", "", AlertLevel.Warning);
        return;
      }

      // Reached only when all four counts parsed; Excluir runs before InsertOrReplace writes m.
      ConfigImpressoraModel.Excluir();
      SQLiteHelper.InsertOrReplace(m);

      await MensagemHelper.ExibirMensagem(this, string.Empty, MensagemHelper.SALVO_COM_SUCESSO, "Ok", "", AlertLevel.Ok);
    }

    protected override bool OnBackButtonPressed()
    {
      Voltar();
      // Returning true marks the press as handled, so Voltar's PopAsync is the only navigation.
      return true;
    }
    private void BtnVoltar_Clicked(System.Object sender, System.EventArgs e)
    {
      Voltar();
    }

    /// <summary>
    /// As async void, its callers return before the pop finishes.
    /// </summary>
    async private void Voltar()
    {
      await Navigation.PopAsync();
    }

    async private void Imprimir_Clicked(Object sender, System.EventArgs e)
    {
      var opcoes = new List<OpcoesPage.Opcoes>();

      var OpcaoSim = new OpcoesPage.Opcoes
      {
        Descricao = "Sim",
        Icone = "finalizar"
      };
      var OpcaoNao = new OpcoesPage.Opcoes
      {
        Descricao = "Não",
        Icone = "fechar"
      };

      opcoes.Add(OpcaoSim);
      opcoes.Add(OpcaoNao);

      var opcoesPage = new OpcoesPage(opcoes);

      await Navigation.PushPopupAsync(opcoesPage);

      // Waits for the popup to report that it closed, then removes it explicitly.
      await opcoesPage.PopupClosedTask;

      await Navigation.RemovePopupPageAsync(opcoesPage);

      // A null selection, such as a popup closed with no choice, leaves the text as it was;
      // otherwise the choice is matched by reference against the two instances built above.
      if (opcoesPage.Selecionado != null)
      {
        if (opcoesPage.Selecionado == OpcaoSim)
        {
          PckImprimir.Text = "Sim";
        }
        else if (opcoesPage.Selecionado == OpcaoNao)
        {
          PckImprimir.Text = "Não";
        }
      }
    }
  }
}

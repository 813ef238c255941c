/*
 * Handles the options toolbar item and the printer button of the configuration page. The options
 * handler builds four option entries and shows them in a popup list. It waits for the popup to
 * close, then branches on the selected entry to open the log page, share the log as a file, share
 * the database file, or import a database file. Both database actions first ask for a support
 * password, and import is refused when a system configuration with a non-loopback host exists.
 * Errors in the sharing and import branches are logged and reported to the user in an error
 * message.
 */
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Utils;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ElreTo.Pages.Comum.OpcoesPage;

namespace ElreTo.Pages.Config
{
    public partial class ConfigPage : ContentPage
    {
        /// <summary>
        /// The selected entry is compared by reference with the local option instances, so these
        /// same objects must be the ones placed in the list. If the popup closes with nothing
        /// chosen, no branch matches and the handler just ends.
        /// </summary>
        private async void TbiOpcoes_Clicked(object sender, EventArgs e)
        {
            var OpcaoVerLog = new Opcoes() { Descricao = "Ver log", Icone = "exibir" };
            var OpcaoCompartilharLog = new Opcoes() { Descricao = "Compartilhar log", Icone = "compartilhar" };
            var OpcaoCompartilharBd = new Opcoes() { Descricao = "Compartilhar banco de dados", Icone = "compartilhar" };
            var OpcaoImportarBd = new Opcoes() { Descricao = "Importar banco de dados", Icone = "download" };
            var opcoesLista = new List<Opcoes> { OpcaoVerLog, OpcaoCompartilharLog, OpcaoCompartilharBd, OpcaoImportarBd };

            var opcoesPage = new OpcoesPage(opcoesLista);
            await Navigation.PushPopupAsync(opcoesPage);
            // Execution pauses here until the user picks an option or dismisses the popup. The
            // popup is then removed explicitly before any further navigation.
            await opcoesPage.PopupClosedTask;
            await Navigation.RemovePopupPageAsync(opcoesPage);
            if (opcoesPage.Selecionado == OpcaoVerLog)
            {
                await Navigation.PushAsync(new LogPage());
            }
            else if (opcoesPage.Selecionado == OpcaoCompartilharLog)
            {
                try
                {
                    // Each log record becomes one line of the form "TYPE datetime object - text".
                    // For example, a record of type "erro" yields a line starting with "ERRO ".
                    // The text is built by repeated concatenation, so the cost grows with the
                    // number of records.
                    var texto = string.Empty;
                    var logs = LogModel.GetLogLista();
                    foreach (LogModel log in logs)
                    {
                        texto += log.Tipo.ToUpper() + " " + log.DataHora + " " + log.Objeto + " - " + log.Texto + "\n";
                    }

                    // ShareLog writes the text and returns the file path. A null or empty path is
                    // reported as a permission problem, and nothing is shared.
                    var dir = DependencyService.Get<Utils.Interfaces.IFileHelper>().ShareLog(texto);
                    if (string.IsNullOrEmpty(dir))
                    {
                        await MensagemHelper.ExibirMensagem(this, MensagemHelper.VERIFICAR_PERMISSAO, MensagemHelper.FALHA_COMPARTILHAR_LOG, "Ok", "", AlertLevel.Error);
                        return;
                    }
                    // Title is this page's own Title property, placed into the share dialog's
                    // heading.
                    var request = new ShareFileRequest
                    {
                        Title = $"Compartilhar {Title}",
                        File = new ShareFile(dir)
                    };

                    await Share.RequestAsync(request);
                }
                catch (Exception ex)
                {
                    Logger.Erro(ex, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
                    await MensagemHelper.ExibirMensagem(this, MensagemHelper.VERIFIQUE_LOG, MensagemHelper.FALHA_COMPARTILHAR_LOG, "Ok", "", AlertLevel.Error);
                }
            }
            else if (opcoesPage.Selecionado == OpcaoCompartilharBd)
            {
                try
                {
                    // The entry is masked. Cancelling the dialog leaves the handler without any
                    // message.
                    var entrySenha = await MensagemHelper.ExibirEntry(this, Keyboard.Default, "Senha do Suporte", "", true);

                    if (!entrySenha.Confirmado)
                        return;
                    else
                    {
                        // The expected password is a fixed prefix plus text from the current date,
                        // so it changes with the date. A mismatch shows an incorrect-password
                        // error, and no database copy is made.
                        if (("NTPDV." + DateTime.Now.Date.ToString("yydd")).Equals(entrySenha.Result))
                        {
                            // SalvarBanco returns a file name, but the file actually shared is the
                            // path from GetLocalFilePath. Both must be non-empty to continue.
                            var nomeArquivo = DependencyService.Get<Utils.Interfaces.IFileHelper>().SalvarBanco();
                            var dir = DependencyService.Get<Utils.Interfaces.IFileHelper>().GetLocalFilePath();
                            if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(nomeArquivo))
                            {
                                await MensagemHelper.ExibirMensagem(this, MensagemHelper.VERIFICAR_PERMISSAO, MensagemHelper.FALHA_COMPARTILHAR_BD, "Ok", "", AlertLevel.Error);
                                return;
                            }

                            var request = new ShareFileRequest
                            {
                                Title = $"Compartilhar {Title}",
                                File = new ShareFile(dir)
                            };
                            await Share.RequestAsync(request);
                        }
                        else
                        {
                            await MensagemHelper.ExibirMensagem(this, MensagemHelper.SENHA_INCORRETA, MensagemHelper.TITULO_SENHA_INCORRETA, "Ok", "", AlertLevel.Error);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Erro(ex, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
                    await MensagemHelper.ExibirMensagem(this, MensagemHelper.VERIFIQUE_LOG, MensagemHelper.FALHA_COMPARTILHAR_BD, "Ok", "", AlertLevel.Error);
                }
            }
            else if (opcoesPage.Selecionado == OpcaoImportarBd)
            {
                try
                {
                    // Import is allowed only when configuration record 1 is missing, has an empty
                    // host, or has host 127.0.0.1. Any other host shows a message that the
                    // database is already configured.
                    var consulta = ConfigSistemaModel.Get(1);
                    if (consulta == null || string.IsNullOrEmpty(consulta.Host) || "127.0.0.1".Equals(consulta.Host))
                    {
                        var entrySenha = await MensagemHelper.ExibirEntry(this, Keyboard.Default, "Senha do Suporte", "", true);
                        if (!entrySenha.Confirmado)
                            return;
                        else
                        {
                            if (("NTPDV." + DateTime.Now.Date.ToString("yydd")).Equals(entrySenha.Result))
                            {
                                var caminho = await FilePicker.PickAsync(new PickOptions { PickerTitle = "SELECIONE BANCO DE DADOS" });
                                // A cancelled picker (null result) or a file whose path does not
                                // end in ".db" ends the branch without a message.
                                if (caminho != null && caminho.FullPath.EndsWith(".db"))
                                {
                                    DependencyService.Get<Utils.Interfaces.IFileHelper>().ImportarBanco(caminho.FullPath);
                                    // After the picked file is imported, the shared connection is
                                    // reopened on the local database path, so later queries read
                                    // the imported data. ConfigSistema is reloaded only after
                                    // that, because reading it before reconnecting would use the
                                    // old connection. Iniciar is then called.
                                    SQLiteHelper.Conexao = new SQLite.SQLiteConnection(DependencyService.Get<Utils.Interfaces.IFileHelper>().GetLocalFilePath(), true);
                                    ConfigSistema = ConfigSistemaModel.Get(1);
                                    Iniciar();
                                }
                            }
                            else
                            {
                                await MensagemHelper.ExibirMensagem(this, MensagemHelper.SENHA_INCORRETA, MensagemHelper.TITULO_SENHA_INCORRETA, "Ok", "", AlertLevel.Error);
                            }
                        }
                    }
                    else
                    {
                        await MensagemHelper.ExibirMensagem(this, MensagemHelper.FALHA_IMPORTAR_BD_CONFIGURADO, MensagemHelper.FALHA_IMPORTAR_BD, "Ok", "", AlertLevel.Error);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // The message and stack trace are logged before the user sees the generic
                    // import failure.
                    Logger.Erro(ex, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
                    await MensagemHelper.ExibirMensagem(this, MensagemHelper.VERIFIQUE_LOG, MensagemHelper.FALHA_IMPORTAR_BD, "Ok", "", AlertLevel.Error);
                }
            }

        }

        private async void BtnImpressora_Clicked(object sender, EventArgs e)
        {
            // Opens the printing configuration page on the navigation stack.
            await Navigation.PushAsync(new ConfigImpressaoPage());
        }
    }
}

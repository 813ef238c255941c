/*
 * Drives the home screen's behaviour. A settings popup refreshes the data, toggles between two
 * colour themes, or logs out. Three menu buttons switch the visible grid between inventory, audit
 * and search, each with a two-phase animation. A send button uploads the counted goods in pages of
 * 30 and reacts to the server's reply. Two tap handlers close and reset the message modal.
 * Barcodes typed or scanned are checked as EAN-13, given a sound, and passed to the search command
 * for the current screen. TipoTela is shared by all of these, and the static colours are refreshed
 * whenever the theme changes.
 */
using Lottie.Forms;
using Newtonsoft.Json.Linq;
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Home.Controls;
using ElreTo.Pages.Inventario;
using ElreTo.Pages.Login;
using ElreTo.Utils;
using ElreTo.Utils.Extensions;
using ElreTo.Utils.Interfaces;
using ElreTo.WS;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// These colours are shared by every HomePage instance and by the menu animations below.
        /// The theme toggle reloads them from the application resources, so any code that reads
        /// them gets the current theme.
        /// </summary>
        public static Color PrimaryColor;
        public static Color PrimaryTextColor;
        public static Color SecondaryColor;
        public static Color SecondaryTextColor;
        public static Color TertiaryColor;
        public static Color TertiaryTextColor;
        public static Color QuaternaryColor;
        public static Color QuaternaryTextColor;

        /// <summary>
        /// Cor do texto das mensagens do modal e as mensagens exibidas nele.
        /// </summary>
        private Color TextColor => PrimaryTextColor;
        /// <summary>
        /// Spans of the modal message. Closing the modal empties the text of at most the first four
        /// of them.
        /// </summary>
        private List<Span> TtkMensagemModal { get; } = new List<Span>();
        /// <summary>
        /// Titles gathered for the modal. Both close handlers clear the list, so each new modal
        /// starts from an empty list.
        /// </summary>
        private List<string> ColectionTitleTextMsgModal { get; } = new List<string>();

        /// <summary>
        /// Menu de opções do botão de configurações: atualizar, alterar o tema e sair.
        /// </summary>
        async void BtnConfiguracoes_Clicked(object send, EventArgs eve)
        {
            Logger.AberturaPagina("HomePage -> Ajustes");

            // The three options are separate instances. The result below is matched by reference
            // against these same objects, so a selection equal to none of them, or no selection at
            // all, runs no branch.
            List<OpcoesPage.Opcoes> listaOpcoes = new List<OpcoesPage.Opcoes>();

            OpcoesPage.Opcoes opcaoAtualizar = new OpcoesPage.Opcoes
            {
                Descricao = "Atualizar",
                Icone = "atualizacao",
            };
            OpcoesPage.Opcoes opcaoTema = new OpcoesPage.Opcoes
            {
                Descricao = "Alterar Tema",
                Icone = "tema",
            };
            OpcoesPage.Opcoes opcaoSair = new OpcoesPage.Opcoes
            {
                Descricao = "Sair",
                Icone = "sair",
            };

            listaOpcoes.Add(opcaoAtualizar);
            listaOpcoes.Add(opcaoTema);
            listaOpcoes.Add(opcaoSair);

            var opcoesPage = new OpcoesPage(listaOpcoes);

            // The popup is shown, then the handler waits for it to close, then any popups left on
            // the stack are removed. Only after that is Selecionado read.
            await Navigation.PushPopupAsync(opcoesPage);
            await opcoesPage.PopupClosedTask;
            await Navigation.PopAllPopupAsync(true);

            if (opcoesPage.Selecionado == opcaoAtualizar)
            {
                Atualizar();
            }
            else if (opcoesPage.Selecionado == opcaoTema)
            {
                // IdTema flips between two palettes. 0 becomes 1 with the first set of colours,
                // and any other value becomes 0 with the second set. TertiaryColor,
                // TertiaryTextColor and QuaternaryTextColor are the same in both.
                if (ConfigSistema.IdTema == 0)
                {
                    ConfigSistema.IdTema = 1;
                    ConfigSistema.PrimaryColor = "#E0E0E0";
                    ConfigSistema.SecondaryColor = "#9E9E9E";
                    ConfigSistema.TertiaryColor = "#4F008A";
                    ConfigSistema.QuaternaryColor = "#FFF";
                    ConfigSistema.PrimaryTextColor = "#1a1a1a";
                    ConfigSistema.SecondaryTextColor = "#1a1a1a";
                    ConfigSistema.TertiaryTextColor = "#FFF";
                    ConfigSistema.QuaternaryTextColor = "#8148AB";
                }
                else
                {
                    ConfigSistema.IdTema = 0;
                    ConfigSistema.PrimaryColor = "#1a1a1a";
                    ConfigSistema.SecondaryColor = "#373737";
                    ConfigSistema.TertiaryColor = "#4F008A";
                    ConfigSistema.QuaternaryColor = "#1a1a1a";
                    ConfigSistema.PrimaryTextColor = "#FFF";
                    ConfigSistema.SecondaryTextColor = "#FFF";
                    ConfigSistema.TertiaryTextColor = "#FFF";
                    ConfigSistema.QuaternaryTextColor = "#8148AB";
                }

                // The new theme is saved before it is applied, so the choice survives a restart
                // even if applying it fails afterwards.
                SQLiteHelper.InsertOrReplace(ConfigSistema);

                App.CarregarTema(ConfigSistema);

                // The statics are read back from Application.Current.Resources only after
                // CarregarTema has run. Each cast throws if a key is missing or holds something
                // other than a Color.
                PrimaryColor = (Color)(Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
                PrimaryTextColor = (Color)(Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"]);
                SecondaryColor = (Color)(Xamarin.Forms.Application.Current.Resources["SecondaryColor"]);
                SecondaryTextColor = (Color)(Xamarin.Forms.Application.Current.Resources["SecondaryTextColor"]);
                TertiaryColor = (Color)(Xamarin.Forms.Application.Current.Resources["TertiaryColor"]);
                TertiaryTextColor = (Color)(Xamarin.Forms.Application.Current.Resources["TertiaryTextColor"]);
                QuaternaryColor = (Color)(Xamarin.Forms.Application.Current.Resources["QuaternaryColor"]);
                QuaternaryTextColor = (Color)(Xamarin.Forms.Application.Current.Resources["QuaternaryTextColor"]);

                // After a theme change the navigation bar takes SecondaryColor. Logging out below
                // gives it PrimaryColor instead.
                DependencyService.Get<IApplication>().AlterarCorNavBar(SecondaryColor);
            }
            else if (opcoesPage.Selecionado == opcaoSair)
            {
                // A new NavigationPage around LoginPage replaces MainPage, so the current
                // navigation stack is dropped rather than popped.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
                DependencyService.Get<IApplication>().AlterarCorNavBar(PrimaryColor);
            }
        }

        /// <summary>
        /// Subscribes every control handler of the page. Each call adds another set of handlers, so
        /// calling it twice makes every event run twice.
        /// </summary>
        void EventosFormulario()
        {
            BtnMenuEscolher.Clicked += async (send, eve) =>
            {
                // TipoTela is set before any await. A second tap while the animation is still
                // running therefore finds the screen already set and does nothing.
                if (TipoTela != Tela.Inventario)
                {
                    TipoTela = Tela.Inventario;
                    Logger.AberturaPagina("HomePage -> Inventário");

                    await Task.Run(
                    async () =>
                    {
                        // All view changes and animations run inside InvokeOnMainThreadAsync, so
                        // they happen on the UI thread whichever thread Task.Run resumes on.
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                        async () =>
                        {
                            // Phase one takes 150 ms. The two buttons slide 150 units down while
                            // FrmInventario animates to SecondaryColor. The grids are then swapped
                            // while the form is in that colour.
                            await Task.WhenAll(new List<Task>
                            {
                                BtnEncerrados.TranslateTo(0, 150, 150, Easing.CubicIn),
                                BtnConfirmarPesquisa.TranslateTo(0, 150, 150, Easing.CubicIn),
                                FrmInventario.ColorTo(HomePage.SecondaryColor,150,Easing.CubicInOut),
                            });

                            // Snaps the buttons back to their resting place right after the
                            // slide-out, so they sit in place on the newly shown grid.
                            BtnConfirmarPesquisa.TranslationX = 0;
                            BtnConfirmarPesquisa.TranslationY = 0;
                            BtnEncerrados.TranslationX = 0;
                            BtnEncerrados.TranslationY = 0;
                            GrdInventario.IsVisible = true;
                            GrdAuditoria.IsVisible = false;
                            GrdPesquisa.IsVisible = false;
                            BtnPesquisarInventario.IsVisible = false;
                            BtnScannerInventario.IsVisible = false;

                            // Phase two starts BtnAdicionar 100 units low and the form at 80%
                            // width. Over 150 ms the button rises to 0, the form grows to full
                            // width, and it animates back to PrimaryColor.
                            BtnAdicionar.TranslationY = 100;
                            FrmInventario.ScaleX = 0.8;
                            await Task.WhenAll(new List<Task>
                            {
                                BtnAdicionar.TranslateTo(0,0,150, Easing.CubicOut),
                                FrmInventario.ColorTo(HomePage.PrimaryColor,150, Easing.CubicInOut),
                                FrmInventario.ScaleXTo(1,150, Easing.CubicInOut),
                            });
                        });
                    });
                }
            };
            BtnMenuAuditar.Clicked += async (send, eve) =>
            {
                if (TipoTela != Tela.Auditoria)
                {
                    // This follows the same two-phase pattern as the inventory button. Phase one
                    // still animates FrmInventario, while phase two animates FrmAuditoria and
                    // BtnEnviar and makes the audit search and scanner buttons visible.
                    TipoTela = Tela.Auditoria;
                    Logger.AberturaPagina("HomePage -> Auditoria");

                    await Task.Run(
                    async () =>
                    {
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                        async () =>
                        {
                            await Task.WhenAll(new List<Task>
                            {
                                BtnConfirmarPesquisa.TranslateTo(0, 150, 150, Easing.CubicIn),
                                BtnEncerrados.TranslateTo(0, 150, 150, Easing.CubicIn),
                                FrmInventario.ColorTo(HomePage.SecondaryColor,150,Easing.CubicInOut),
                            });

                            BtnConfirmarPesquisa.TranslationX = 0;
                            BtnConfirmarPesquisa.TranslationY = 0;
                            BtnEncerrados.TranslationX = 0;
                            BtnEncerrados.TranslationY = 0;
                            GrdInventario.IsVisible = false;
                            GrdAuditoria.IsVisible = true;
                            GrdPesquisa.IsVisible = false;
                            BtnPesquisarAuditoria.IsVisible = true;
                            BtnScannerAuditoria.IsVisible = true;

                            BtnEnviar.TranslationY = 100;
                            FrmAuditoria.ScaleX = 0.8;
                            await Task.WhenAll(new List<Task>
                            {
                                BtnEnviar.TranslateTo(0,0,150, Easing.CubicOut),
                                FrmAuditoria.ColorTo(HomePage.PrimaryColor,150, Easing.CubicInOut),
                                FrmAuditoria.ScaleXTo(1,150, Easing.CubicInOut),
                            });
                        });
                    });
                }
            };
            BtnMenuBuscar.Clicked += async (send, eve) =>
            {
                // Unlike the other two menu buttons this one has no guard, so every tap runs the
                // animation. A tap while already in search sets TipoTela back to Inventario.
                if (TipoTela != Tela.Pesquisa)
                    TipoTela = Tela.Pesquisa;
                else
                    TipoTela = Tela.Inventario;

                Logger.AberturaPagina("HomePage -> Auditoria");

                await Task.Run(
                async () =>
                {
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                    async () =>
                    {
                        await Task.WhenAll(new List<Task>
                        {
                            BtnEncerrados.TranslateTo(0, 150, 150, Easing.CubicIn),
                            BtnConfirmarPesquisa.TranslateTo(0, 150, 150, Easing.CubicIn),
                            FrmInventario.ColorTo(HomePage.SecondaryColor,150,Easing.CubicInOut),
                        });

                        BtnConfirmarPesquisa.TranslationX = 0;
                        BtnConfirmarPesquisa.TranslationY = 0;
                        BtnEncerrados.TranslationX = 0;
                        BtnEncerrados.TranslationY = 0;
                        GrdInventario.IsVisible = false;
                        GrdAuditoria.IsVisible = false;
                        GrdPesquisa.IsVisible = true;
                        // All four search and scanner buttons are hidden, for both inventory and
                        // audit.
                        BtnPesquisarInventario.IsVisible = false;
                        BtnScannerInventario.IsVisible = false;
                        BtnPesquisarAuditoria.IsVisible = false;
                        BtnScannerAuditoria.IsVisible = false;

                        BtnAdicionar.TranslationY = 100;
                        FrmInventario.ScaleX = 0.8;
                        await Task.WhenAll(new List<Task>
                        {
                            BtnAdicionar.TranslateTo(0,0,150, Easing.CubicOut),
                            FrmInventario.ColorTo(HomePage.PrimaryColor,150, Easing.CubicInOut),
                            FrmInventario.ScaleXTo(1,150, Easing.CubicInOut),
                        });
                    });
                });
            };
            // The loading overlay is shown around the confirmation question and then hidden.
            // Nothing is sent unless the user answers with the confirming button.
            BtnEnviar.Clicked += async (send, eve) =>
            {
                MensagemHelper.ExibirLoading("Enviando...");

                var result = await MensagemHelper.ExibirMensagem(this,
                    "Tem certeza que deseja enviar as mercadorias para o sistema?",
                    "Atenção",
                    "Sim, Enviar",
                    "Cancelar",
                    AlertLevel.Info);

                MensagemHelper.OcultarLoading();

                if (result)
                {
                    MensagemHelper.ExibirLoading("Enviando...");
                    // The upload runs as a lambda handed to Definicao.ExecutarFuncao, with
                    // Definicao.FALHA_REQUISAO passed as its second argument.
                    var limpa = ElreTo.Utils.Definicao.ExecutarFuncao(async () =>
                    {
                        bool Continuar = true;
                        // The loop requests pages of limit rows, starting at offset skip, for the
                        // company, the inventory and its current count.
                        int skip = 0;
                        int limit = 30;
                        string retorno = null;

                        while (Continuar)
                        {
                            var LsMercadoria = MercadoriaInventario.GetEnviar(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, skip, limit);

                            // Each row becomes an anonymous object, so the JSON property names are
                            // exactly IdEmpresa, IdInventario, ContagemAtual, DataHoraCriacao and
                            // QuantidadeContada, the counted quantity of the line.
                            var jaMercTemp = LsMercadoria.Select(f => new { f.IdEmpresa, f.IdInventario, ContagemAtual = f.IdContagem, DataHoraCriacao = f.DataHora, QuantidadeContada = f.Qtd });

                            EmpresaModel emp = EmpresaModel.Get();

                            // Each page is posted on its own as a JSON array. A ServiceWrapper is
                            // built from ConfigSistema and the company's CodigoApi, and each reply
                            // is compared against the fixed strings below.
                            retorno = await new ServiceWrapper(
                                ConfigSistema,
                                emp.CodigoApi
                            ).PostMeuErp(
                                "/inventario/salvar/mercadoria/v1",
                                JArray.FromObject(
                                    jaMercTemp
                                ).ToString()
                            );

                            // A null, empty or "FALHA" reply stops the upload at once. Rows of
                            // earlier pages that were answered "OK" stay flagged as sent.
                            if (string.IsNullOrEmpty(retorno) || "FALHA".Equals(retorno))
                            {
                                await MensagemHelper.OcultarLoading();

                                await MensagemHelper.ExibirMensagem(this,
                                "Não foi possível enviar as mercadorias para o inventário, tente novamente mais tarde.",
                                "Falha ao enviar mercadorias!",
                                "Ok",
                                "",
                                AlertLevel.Error);
                                return;
                            }
                            else if ("INVENTARIO_ENCERRADO".Equals(retorno))
                            {
                                await MensagemHelper.OcultarLoading();

                                await MensagemHelper.ExibirMensagem(this,
                                "Não é possível enviar mercadorias para um inventário encerrado, os dados serão atualizados.",
                                "O inventário foi encerrado!",
                                "Ok",
                                "",
                                AlertLevel.Warning);

                                if (await SQLiteHelper.AtualizarDadosMeuErp(ConfigSistema) != Definicao.SUCESSO)
                                {
                                    await MensagemHelper.ExibirMensagem(this,
                                    "Não foi possível atualizar os dados, tente novamente mais tarde.",
                                    "Falha ao atualizar dados!",
                                    "Ok",
                                    "",
                                    AlertLevel.Error);
                                }

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    App.AlterarTela(new HomePage());
                                });
                                return;
                            }
                            else if ("OK".Equals(retorno))
                            {
                                // Only an "OK" reply flags the page's rows as sent and saves them.
                                // Any other reply leaves them unflagged and the loop moves on to
                                // the next page.
                                foreach (var MercTemp in LsMercadoria)
                                {
                                    MercTemp.FlagEnviado = true;
                                    SQLiteHelper.InsertOrReplace(MercTemp);
                                }
                            }

                            skip += limit;

                            // The loop goes on only while a page comes back full. Page sizes of
                            // 30, 30 and 5 give three requests. If the third page had 0 rows, an
                            // empty array would still be posted on that pass.
                            Continuar = LsMercadoria.Count >= limit;
                        }

                        await MensagemHelper.OcultarLoading();

                        // retorno is the reply to the last page. It cannot be null or empty here,
                        // because those replies returned earlier.
                        if (retorno.Equals("OK"))
                        {
                            // On success the inventory screen is left on the UI thread, and the
                            // toast appears 300 ms later.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                BtnVoltarInventario_Clicked(send, eve);
                                await Task.Delay(300);
                                ExibirToast("Mercadorias enviadas com sucesso!");
                            });
                        }
                        else
                        {
                            await MensagemHelper.ExibirMensagem(this,
                                "Não foi possível enviar as mercadorias para o inventário, tente novamente mais tarde.",
                                "Falha ao enviar mercadorias!",
                                "Ok",
                                "",
                                AlertLevel.Error);
                        }

                    }, Definicao.FALHA_REQUISAO);
                }
            };

            // This handler and the TtkModal tap handler below do the same reset. Both hide the
            // modal buttons, fade the modal out over 450 ms, restore the label colours to
            // TextColor, and clear the labels, spans and titles.
            TtkClose.Tapped += async (send, eve) =>
            {
                BtnCancelar.IsVisible = false;
                BtnConfirmarModal.IsVisible = false;

                await TtkModal.FadeTo(0, 450);

                TtkModalLbl0.TextColor = TextColor;
                TtkModalLbl1.TextColor = TextColor;
                TtkModalLbl2.TextColor = TextColor;
                TtkModalLbl3.TextColor = TextColor;

                TtkModalLbl0.Text = "";
                TtkModalLbl1.Text = "";
                TtkModalLbl2.Text = "";
                TtkModalLbl3.Text = "";

                int iPosicao = 0;
                // The switch covers only positions 0 to 3, so spans from the fifth onward keep
                // their text.
                foreach (var item in TtkMensagemModal)
                {
                    switch (iPosicao)
                    {
                        case 0:
                            TtkMensagemModal[0].Text = "";
                            break;

                        case 1:
                            TtkMensagemModal[1].Text = "";
                            break;

                        case 2:
                            TtkMensagemModal[2].Text = "";
                            break;

                        case 3:
                            TtkMensagemModal[3].Text = "";
                            break;
                    }
                    iPosicao++;
                }

                ColectionTitleTextMsgModal.Clear();
            };

            // Tapping the modal itself closes it with exactly the same reset as TtkClose.
            TtkModal.Tapped += async (send, eve) =>
            {
                BtnCancelar.IsVisible = false;
                BtnConfirmarModal.IsVisible = false;

                await TtkModal.FadeTo(0, 450);

                TtkModalLbl0.TextColor = TextColor;
                TtkModalLbl1.TextColor = TextColor;
                TtkModalLbl2.TextColor = TextColor;
                TtkModalLbl3.TextColor = TextColor;

                TtkModalLbl0.Text = "";
                TtkModalLbl1.Text = "";
                TtkModalLbl2.Text = "";
                TtkModalLbl3.Text = "";

                int iPosicao = 0;
                foreach (var item in TtkMensagemModal)
                {
                    switch (iPosicao)
                    {
                        case 0:
                            TtkMensagemModal[0].Text = "";
                            break;

                        case 1:
                            TtkMensagemModal[1].Text = "";
                            break;

                        case 2:
                            TtkMensagemModal[2].Text = "";
                            break;

                        case 3:
                            TtkMensagemModal[3].Text = "";
                            break;
                    }
                    iPosicao++;
                }

                ColectionTitleTextMsgModal.Clear();
            };
            // The search and audit fields check and search their own text, as the camera
            // callback does; PesquisarPorCodigoBarras reads the inventory field.
            TxtCodigoBarrasPesquisa.Completed += async (send, eve) =>
            {
                await AvaliarEntradaDoCodigoDeBarras(TxtCodigoBarrasPesquisa.Text, TxtCodigoBarrasPesquisa);
            };
            TxtCodigoBarrasAuditoria.Completed += async (send, eve) =>
            {
                await AvaliarEntradaDoCodigoDeBarras(TxtCodigoBarrasAuditoria.Text, TxtCodigoBarrasAuditoria);
            };
            TxtCodigoBarrasInventario.Completed += async (send, eve) =>
            {
                // Completing the inventory field bypasses AvaliarEntradaDoCodigoDeBarras. No sound
                // plays and no EAN-13 check happens before the command runs.
                BtnPesquisarInventario.Command.Execute(null);
            };

            // Each call of this method records one "Abriu HomePage" event.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Abriu HomePage");

            // Any change of the content's Parent property records the close event, so every time
            // the content is reparented or detached counts as one.
            Content.PropertyChanged += (send, eve) =>
            {
                if (eve.PropertyName == "Parent")
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Fechou HomePage");
                }
            };
        }

        /// <summary>
        /// Scanner callback for the search and audit screens. It writes the code into that screen's
        /// field and then evaluates it. On the inventory screen it does nothing, and as an async
        /// void method its caller cannot await it.
        /// </summary>
        public async void VoltarBarras2(string barras)
        {
            if (TipoTela == Tela.Pesquisa)
            {
                TxtCodigoBarrasPesquisa.Text = barras;

                await AvaliarEntradaDoCodigoDeBarras(barras, TxtCodigoBarrasPesquisa);
            }
            else if (TipoTela == Tela.Auditoria)
            {
                TxtCodigoBarrasAuditoria.Text = barras;

                await AvaliarEntradaDoCodigoDeBarras(barras, TxtCodigoBarrasAuditoria);
            }

        }

        /// <summary>
        /// Plays a sound for a valid EAN-13 and starts the search command of the current screen, or
        /// otherwise shows an invalid-code message. barras is not copied into t here, so callers
        /// pass t's own text or set it first, as VoltarBarras2 does.
        /// </summary>
        public async Task AvaliarEntradaDoCodigoDeBarras(string barras , Entry t)
        {

                ISimpleAudioPlayer player = null;

                // With the search grid showing, AudioBeep plays outside audit and AudioFail
                // plays in audit. With the grid hidden, the roles swap. Either sound plays only
                // for a valid EAN-13.
                if (GrdPesquisa.IsVisible == true)
                {
                    // The two checks on each side cover every TipoTela value, so player is always
                    // assigned. For example, search grid visible with Pesquisa gives AudioBeep,
                    // audit grid with Auditoria gives AudioBeep, and inventory gives AudioFail.
                    if (TipoTela != Tela.Auditoria)
                    {
                        player = AudioBeep;
                    }
                    else if (TipoTela == Tela.Auditoria)
                    {
                        player = AudioFail;
                    }
                }
                else
                {
                    if (TipoTela != Tela.Auditoria)
                    {
                        player = AudioFail;
                    }
                    else if (TipoTela == Tela.Auditoria)
                    {
                        player = AudioBeep;
                    }
                }

                if (barras.IsEan13())
                {
                    player.Play();
                    // t only receives focus. The command chosen depends on TipoTela: Inventario
                    // uses BtnPesquisarInventario, Pesquisa uses BtnBuscarMercadoria, and
                    // Auditoria uses BtnPesquisarAuditoria.
                    if (TipoTela == Tela.Inventario)
                    {
                        t.Focus();
                        BtnPesquisarInventario.Command.Execute(null);
                    }
                    else if (TipoTela == Tela.Pesquisa)
                    {
                        t.Focus();
                        BtnBuscarMercadoria.Command.Execute(null);
                    }
                    else if (TipoTela == Tela.Auditoria)
                    {
                        t.Focus();
                        BtnPesquisarAuditoria.Command.Execute(null);
                    }
                }
                else
                {
                    // An invalid code plays no sound and shows the rejected text in the message.
                    await MensagemHelper.ExibirMensagem(this, $"Código de barras inválido: {barras}");
                }
        }

        /// <summary>
        /// Synchronous variant of VoltarBarras2. It sets the field, focuses it and runs the command
        /// straight away, with no EAN-13 check and no sound. On the inventory screen it does
        /// nothing.
        /// </summary>
        public void VoltarBarras(string barras)
        {
            if (TipoTela == Tela.Pesquisa)
            {
                TxtCodigoBarrasPesquisa.Text = barras;
                TxtCodigoBarrasPesquisa.Focus();
                BtnBuscarMercadoria.Command.Execute(null);
            }
            else if (TipoTela == Tela.Auditoria)
            {
                TxtCodigoBarrasAuditoria.Text = barras;
                TxtCodigoBarrasAuditoria.Focus();
                BtnPesquisarAuditoria.Command.Execute(null);
            }
        }

        /// <summary>
        /// Checks the inventory field. A valid EAN-13 runs the inventory search command, and any
        /// other value gets a message; retorno holds only that message text.
        /// </summary>
        async Task PesquisarPorCodigoBarras()
        {

            bool isEan13 = TxtCodigoBarrasInventario.Text.IsEan13();

            string retorno = "";

            if (isEan13)
            {
                BtnPesquisarInventario.Command.Execute(null);
            }
            else
            {
                string numero = TxtCodigoBarrasInventario.Text;

                // All returns true for an empty string, so an empty field lands in the first
                // branch. The Length check below is reached only by text that contains a
                // non-digit. For example, "12345" gives "Moeda no código de barras", and "12A45"
                // gives "Código de barras inválido: 12A45".
                bool numerico = numero.All(char.IsDigit);

                if (numerico)
                {
                    retorno = "Moeda no código de barras";
                    await MensagemHelper.ExibirMensagem(this, retorno);
                }
                else if (TxtCodigoBarrasInventario.Text.Length > 0)
                {
                    retorno = $"Código de barras inválido: {numero}";
                    await MensagemHelper.ExibirMensagem(this, retorno);
                }
            }
        }
    }
}

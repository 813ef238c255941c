using Lottie.Forms;
using Newtonsoft.Json.Linq;
using ElreTo.Helpers;
using ElreTo.Models;
using ElreTo.Pages.Camera;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Configuracoes;
using ElreTo.Pages.Home.Controls;
using ElreTo.Pages.Inventario;
using ElreTo.Pages.Inventario.Controls;
using ElreTo.Pages.Login;
using ElreTo.Pages.Sincronizacao;
using ElreTo.Utils;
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// These values are shared by every instance and read by the transition animations. They
        /// are refreshed from the Application resources after App.CarregarTema.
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
        /// Wires every page handler. Each call adds the handlers again, so it must run once per
        /// page.
        /// </summary>
        void EventosFormulario()
        {
            BtnConfiguracoes.Clicked += async (send, eve) =>
            {
                Logger.AberturaPagina("HomePage -> Ajustes");

                List<OpcoesPage.Opcoes> listaOpcoes = new List<OpcoesPage.Opcoes>();

                // The selection is matched against these exact instances, so Selecionado must be
                // one of the objects created here.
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
                listaOpcoes.Add(opcaoSair);

                var opcoesPage = new OpcoesPage(listaOpcoes);

                // Selecionado is read only after PopupClosedTask completes and every popup has
                // been removed.
                await Navigation.PushPopupAsync(opcoesPage);
                await opcoesPage.PopupClosedTask;
                await Navigation.PopAllPopupAsync(true);

                if (opcoesPage.Selecionado == opcaoAtualizar)
                {
                    Atualizar();
                }
                else if (opcoesPage.Selecionado == opcaoTema)
                {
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

                    SQLiteHelper.InsertOrReplace(ConfigSistema);

                    App.CarregarTema(ConfigSistema);

                    PrimaryColor = (Color)(Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
                    PrimaryTextColor = (Color)(Xamarin.Forms.Application.Current.Resources["PrimaryTextColor"]);
                    SecondaryColor = (Color)(Xamarin.Forms.Application.Current.Resources["SecondaryColor"]);
                    SecondaryTextColor = (Color)(Xamarin.Forms.Application.Current.Resources["SecondaryTextColor"]);
                    TertiaryColor = (Color)(Xamarin.Forms.Application.Current.Resources["TertiaryColor"]);
                    TertiaryTextColor = (Color)(Xamarin.Forms.Application.Current.Resources["TertiaryTextColor"]);
                    QuaternaryColor = (Color)(Xamarin.Forms.Application.Current.Resources["QuaternaryColor"]);
                    QuaternaryTextColor = (Color)(Xamarin.Forms.Application.Current.Resources["QuaternaryTextColor"]);

                    DependencyService.Get<IApplication>().AlterarCorNavBar(SecondaryColor);
                }
                else if (opcoesPage.Selecionado == opcaoSair)
                {
                    // Replacing MainPage drops the whole navigation stack.
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                    DependencyService.Get<IApplication>().AlterarCorNavBar(PrimaryColor);
                }
            };
            BtnMenuEscolher.Clicked += async (send, eve) =>
            {
                // Pressing the menu for the screen already shown does nothing, so the transition
                // never replays.
                if (TipoTela != Tela.Inventario)
                {
                    TipoTela = Tela.Inventario;
                    Logger.AberturaPagina("HomePage -> Inventário");

                    await Task.Run(
                    async () =>
                    {
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                        async () =>
                        {
                            // The outgoing buttons slide 150 units down while the frame fades to
                            // the secondary colour. Their translation is reset to 0 once the grids
                            // are swapped, ready for the next entrance.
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
                            GrdInventario.IsVisible = true;
                            GrdAuditoria.IsVisible = false;
                            GrdPesquisa.IsVisible = false;
                            BtnPesquisarInventario.IsVisible = false;
                            BtnScannerInventario.IsVisible = false;

                            // The entering button starts 100 units lower and the frame at 80 %
                            // width. Both ease into place while the frame returns to the primary
                            // colour.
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
                // This menu button toggles: a second press sets TipoTela back to Inventario. The
                // transition runs on every press.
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
            BtnEncerradosPage.Clicked += (send, eve) =>
            {
                Application.Current.MainPage.Navigation.PushAsync(
                    new InventarioPage(ConfigSistema, true)
                );
            };

            BtnBuscarMercadoria.Clicked += async (send, eve) =>
            {
                MensagemHelper.ExibirLoading(ConfigSistema);

                var lerCodigoBarras = ElreTo.Utils.Definicao.ExecutarFuncao(() =>
                 {
                     ConsultarMercadoria(TxtCodigoBarrasPesquisa.Text.IsNullOrEmpty());
                 },
                 Definicao.FALHA_REQUISAO,
                 "Não foi possível consultar a mercadoria!");

                MensagemHelper.OcultarLoading();

                if (lerCodigoBarras == Definicao.FALHA_REQUISAO)
                {
                    await MensagemHelper.ExibirMensagem(ConfigSistema,
                        "Não foi possível realizar a consulta da mercadoria, tente novamente mais tarde.",
                        "Falha ao carregar dados!",
                        "Ok",
                        "",
                        AlertLevel.Error);
                }
            };

            BtnPesquisarInventario.Clicked += async (send, eve) =>
            {
                MensagemHelper.ExibirLoading(ConfigSistema);
                List<MercadoriaInventario> ListaMercadoriaTemp = new List<MercadoriaInventario>();

                var busca = ElreTo.Utils.Definicao.ExecutarFuncao(() =>
                {
                    ListaMercadoriaTemp = MercadoriaInventario.GetPorBarras(ConfigSistema.IdEmpresa, Inventario.Id, TxtCodigoBarrasInventario.Text);
                },
                Definicao.FALHA_REQUISAO,
                "Não foi possível realizar as pesquisas de mercadorias!");

                if (busca == Definicao.FALHA_REQUISAO || ListaMercadoriaTemp == null || ListaMercadoriaTemp.Count == 0)
                {
                    await MensagemHelper.ExibirMensagem(ConfigSistema,
                        "Esta mercadoria não foi contada.",
                        "Busca sem resultados");
                }
                else
                {
                    // Task.Run only leaves the caller's context. Every control change inside still
                    // runs on the main thread through InvokeOnMainThreadAsync.
                    await Task.Run(
                        async () =>
                        {
                            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                                 async () =>
                                 {
                                     // The list slides 1400 units off to the left, its ItemsSource
                                     // is swapped, and it slides back in. The reload therefore
                                     // happens out of sight.
                                     await Task.WhenAll(new List<Task>
                                     {
                                         LtvEncontrada.TranslateTo(-1400,LtvEncontrada.TranslationY,600,Easing.CubicIn),
                                     });

                                     ListMercadoriaInventario.ItemsSource = ListaMercadoriaTemp;
                                     ListMercadoriaInventario.SelectedItem = null;

                                     await Task.WhenAll(new List<Task>
                                     {
                                         LtvEncontrada.TranslateTo(0,LtvEncontrada.TranslationY,450,Easing.CubicOut),
                                     });

                                     MensagemHelper.OcultarLoading();
                                 });
                        }
                    );

                    // Only a single match opens the detail view with a photo. Two or more matches
                    // stay in the list only.
                    if (ListaMercadoriaTemp.Count == 1)
                    {
                        var mercadoriaInventario = ListaMercadoriaTemp.First();

                        var maFoto = await mercadoriaInventario.GetFotos(ConfigSistema.IdEmpresa, 1);
                        // With no stored photo, remote photo URLs are fetched, downloads start,
                        // and a looping placeholder animation fills the slot. With a stored photo,
                        // the first local file is shown directly.
                        if (maFoto.Count == 0)
                        {
                            MensagemHelper.ExibirLoading(ConfigSistema);

                            var getFoto = ElreTo.Utils.Definicao.ExecutarFuncao(() => 
                            {
                                string[] lsFotos = null;
                                // With UrlFoto set to "OCULTAR", the URL is built from the
                                // barcode's hash code plus "_1.png". The same hash is passed to
                                // BaixarImagem, so both use one key.
                                if (Settings.UrlFoto == "OCULTAR")
                                {
                                    var tpUrlFoto = $"{WS.ServiceWrapper.UrlFotos(ConfigSistema)}/{mercadoriaInventario.CodigoBarras.GetHashCode()}_1.png";
                                    lsFotos = new WS.ServiceWrapper(
                                        ConfigSistema
                                    ).GetFotoMeuErp(tpUrlFoto, ElreTo.Utils.Definicao.QtdMaximaFoto);
                                }
                                else
                                {
                                    // The barcode text is parsed as a query string so that a "ret"
                                    // parameter can replace the reference. For "7891234567890"
                                    // there is no key, param["ret"] is null and Referencia is
                                    // used. For "x=1&ret=42", 42 is used instead. A non-numeric
                                    // ret makes int.Parse throw inside the action given to
                                    // ExecutarFuncao.
                                    var param = HttpUtility.ParseQueryString(mercadoriaInventario.CodigoBarras);

                                    lsFotos = new WS.ServiceWrapper(
                                        ConfigSistema
                                    ).GetFoto(
                                        mercadoriaInventario.DescricaoMercadoria,
                                        string.IsNullOrEmpty(param["ret"]) ? mercadoriaInventario.Referencia : int.Parse(param["ret"]),
                                        mercadoriaInventario.CorMercadoria,
                                        mercadoriaInventario.ResumoTamanhoMercadoria,
                                        ElreTo.Utils.Definicao.QtdMaximaFoto
                                    );
                                }

                                if (lsFotos != null)
                                {
                                    var imgUrlSvgGenerico = Application.Current.Resources["img_generico"] as string;

                                    foreach (var itemFoto in lsFotos)
                                    {
                                        var url = new Uri(itemFoto);
                                        var file_path = url.AbsolutePath;
                                        var file_type = file_path.Substring(file_path.LastIndexOf(".") + 1);
                                        var file_name = file_path.Substring(file_path.LastIndexOf("/") + 1);

                                        // The generic placeholder URL from the app resources is
                                        // never downloaded. Only other URLs whose last path
                                        // segment is not "png" reach BaixarImagem.
                                        if (imgUrlSvgGenerico != itemFoto && file_name != "png")
                                        {
                                            BaixarImagem(itemFoto, file_name, mercadoriaInventario.CodigoBarras.GetHashCode(), ElreTo.Utils.Definicao.QtdMaximaFoto);
                                        }
                                    }
                                }
                            }, Definicao.FALHA_REQUISAO);

                            // RepeatCount -1 keeps the animation looping. Its visibility follows
                            // this page's CarregaFoto property, and GrdFoto gets the page as its
                            // BindingContext.
                            var imgGenerico = new AnimationView
                            {
                                Animation = "produto_generico.json",
                                AutoPlay = true,
                                RepeatCount = -1,
                            };
                            imgGenerico.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                            imgGenerico.SetBinding(Image.IsVisibleProperty, new Binding("CarregaFoto"));

                            // Each opened item adds one view to RlyConteudo. Confirming the item
                            // in BtnConfirmarPesquisa clears these children again.
                            RlyConteudo.Children.Add(imgGenerico, 0, 0);

                            GrdFoto.BindingContext = this;

                            GrdMercadoria.IsVisible = true;
                            LtvEncontrada.IsVisible = false;
                            GrdInventario.IsVisible = false;
                            GrdAuditoria.IsVisible = false;
                            GrdPesquisa.IsVisible = false;

                            BtnAdicionar.IsVisible = false;
                            BtnEnviar.IsVisible = false;

                            if (TipoTela == Tela.Inventario)
                            {
                                BtnConfirmarPesquisa.IsVisible = true;
                            }
                            else if (TipoTela == Tela.Pesquisa)
                            {
                                BtnConfirmarPesquisa.IsVisible = true;
                                ListMercadoria.Margin = new Thickness(0, 265, 0, 0);
                            }

                            // These are the start values for the entrance animation below. The
                            // confirm button begins 100 units lower, five times larger and half
                            // transparent. The list begins at 75 % size and 25 % opacity. All of
                            // them ease back to scale 1, opacity 1 and translation 0 together.
                            BtnEncerrados.TranslationY = 100;
                            
                            BtnConfirmarPesquisa.TranslationY = 100;
                            BtnConfirmarPesquisa.Scale = 5;
                            BtnConfirmarPesquisa.Opacity = 0.5;

                            ListMercadoria.Scale = 0.75;
                            ListMercadoria.Opacity = 0.25;
                            // After this, ListMecadoriaAnima holds only ListMercadoria, so StLista
                            // is that same view.
                            ListMecadoriaAnima.Clear();
                            
                            ListMecadoriaAnima.Add(ListMercadoria);

                            var StLista = ListMecadoriaAnima.First();

                            await Task.Run(
                                async () =>
                                {
                                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                                         async () =>
                                         {
                                             List<Task> ltLista = new List<Task>();

                                             ltLista.Add(StLista.ScaleTo(1, 300, Easing.CubicInOut));
                                             ltLista.Add(StLista.FadeTo(1, 300, Easing.CubicInOut));

                                             ltLista.Add(BtnConfirmarPesquisa.FadeTo(1, 150, Easing.CubicInOut));
                                             ltLista.Add(BtnConfirmarPesquisa.TranslateTo(0, 0, 150, Easing.CubicInOut));
                                             ltLista.Add(BtnConfirmarPesquisa.ScaleTo(1, 150, Easing.CubicInOut));

                                             if (TipoTela == Tela.Inventario)
                                             {
                                                 ltLista.Add(BtnEncerrados.TranslateTo(0,0,150,Easing.CubicOut));
                                             }

                                             await Task.WhenAll(ltLista);

                                             MensagemHelper.OcultarLoading();
                                         }
                                    );
                                }
                            );
                        }
                        else
                        {
                            MensagemHelper.OcultarLoading();

                            if (TipoTela == Tela.Inventario)
                            {
                                var imagemProduto = new Image
                                {
                                    Source = ImageSource.FromFile(maFoto.First().Foto),
                                    Margin = new Thickness(0),
                                    Aspect = Aspect.AspectFill,
                                };
                                imagemProduto.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];

                                RlyConteudo.Children.Add(imagemProduto, 0, 0);

                                GrdFoto.BindingContext = this;

                                GrdMercadoria.IsVisible = true;
                                LtvEncontrada.IsVisible = false;
                                GrdInventario.IsVisible = false;
                                GrdAuditoria.IsVisible = false;
                                GrdPesquisa.IsVisible = false;

                                if (TipoTela == Tela.Inventario)
                                {
                                    BtnConfirmarPesquisa.IsVisible = true;
                                }

                                BtnEncerrados.TranslationY = 100;

                                ListMercadoria.ItemsSource = new List<MercadoriaInventario> { mercadoriaInventario };
                                ListMercadoria.Margin = new Thickness(0, 265, 0, 0);

                                BtnConfirmarPesquisa.TranslationY = 100;
                                BtnConfirmarPesquisa.Scale = 5;
                                BtnConfirmarPesquisa.Opacity = 0.5;

                                ListMercadoria.Scale = 0.75;
                                ListMercadoria.Opacity = 0.25;

                                ListMecadoriaAnima.Clear();
                                ListMecadoriaAnima.Add(ListMercadoria);

                                var StLista = ListMecadoriaAnima.First();
                                
                                await Task.Run(
                                    async () =>
                                    {
                                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                                             async () =>
                                             {
                                                 List<Task> ltLista = new List<Task>();

                                                 ltLista.Add(StLista.ScaleTo(1, 300, Easing.CubicInOut));
                                                 ltLista.Add(StLista.FadeTo(1, 300, Easing.CubicInOut));

                                                 ltLista.Add(BtnConfirmarPesquisa.FadeTo(1, 150, Easing.CubicInOut));
                                                 ltLista.Add(BtnConfirmarPesquisa.TranslateTo(0, 0, 150, Easing.CubicInOut));
                                                 ltLista.Add(BtnConfirmarPesquisa.ScaleTo(1, 150, Easing.CubicInOut));

                                                 if (TipoTela == Tela.Inventario)
                                                 {
                                                     ltLista.Add(BtnEncerrados.TranslateTo(0, 0, 150, Easing.CubicOut));
                                                 }

                                                 await Task.WhenAll(ltLista);

                                                 MensagemHelper.OcultarLoading();
                                             }
                                        );
                                    }
                                );
                            }
                        }
                    }
                    else
                    {
                        MensagemHelper.OcultarLoading();
                    }
                }
            };
            BtnPesquisarAuditoria.Clicked += async (send, eve) =>
            {
                MensagemHelper.ExibirLoading(ConfigSistema);
                List<Mercadoria> ListaMercadoriaTemp = new List<Mercadoria>();

                var verificacao = ElreTo.Utils.Definicao.ExecutarFuncao(() =>
                {
                    // With the checkbox set, the lookup goes to the product catalogue under
                    // ConfigSistemaSync.IdEmpresa and expands the first match with
                    // ObterTreeMercadorias. No match gives an empty list, which leads to the "not
                    // found" message. With the checkbox clear, it lists the counted items of the
                    // current inventory ordered by Sequencia.
                    if (ChkMercadoriaMeuErp.IsChecked == true)
                    {
                        ListaMercadoriaTemp = Mercadoria.GetPorBarras(ConfigSistemaSync.IdEmpresa, TxtCodigoBarrasAuditoria.Text).FirstOrDefault()?.ObterTreeMercadorias(ConfigSistemaSync.IdEmpresa) ?? new List<Mercadoria>();
                    }
                    else
                    {
                        ListaMercadoriaTemp = MercadoriaInventario.GetPorBarras(
                            ConfigSistema.IdEmpresa,
                            Inventario.Id,
                            TxtCodigoBarrasAuditoria.Text
                        ).OrderBy(c => c.Sequencia).ToList();
                    }
                },
                Definicao.FALHA_VERIFICACAO,
                "Não foi possível realizar a verificação de mercadoria!");

                if (verificacao == Definicao.FALHA_VERIFICACAO || ListaMercadoriaTemp == null || ListaMercadoriaTemp.Count == 0)
                {
                    await MensagemHelper.ExibirMensagem(ConfigSistema,
                        "Mercadoria não encontrada no sistema.",
                        "Verificação de código de barras");
                }
                else
                {
                    await Task.Run(
                        async () =>
                        {
                            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                                async () =>
                                {
                                    await Task.WhenAll(new List<Task>
                                     {
                                         LtvEncontrada.TranslateTo(-1400,LtvEncontrada.TranslationY,600,Easing.CubicIn),
                                     });

                                    ListMercadoriaAuditoria.ItemsSource = ListaMercadoriaTemp;
                                    ListMercadoriaAuditoria.SelectedItem = null;

                                    await Task.WhenAll(new List<Task>
                                     {
                                         LtvEncontrada.TranslateTo(0,LtvEncontrada.TranslationY,450,Easing.CubicOut),
                                     });

                                    MensagemHelper.OcultarLoading();
                                });
                        }
                    );

                    // As in inventory, only a single match opens the photo detail view.
                    if (ListaMercadoriaTemp.Count == 1)
                    {
                        var mercadoria = ListaMercadoriaTemp.First();

                        var maFoto = await mercadoria.GetFotos(ConfigSistema.IdEmpresa, 1);
                        if (maFoto.Count == 0)
                        {
                            MensagemHelper.ExibirLoading(ConfigSistema);

                            var getFoto = ElreTo.Utils.Definicao.ExecutarFuncao(() =>
                            {
                                string[] lsFotos = null;
                                if (Settings.UrlFoto == "OCULTAR")
                                {
                                    var tpUrlFoto = $"{WS.ServiceWrapper.UrlFotos(ConfigSistema)}/{mercadoria.CodigoBarras.GetHashCode()}_1.png";
                                    lsFotos = new WS.ServiceWrapper(
                                        ConfigSistema
                                    ).GetFotoMeuErp(tpUrlFoto, ElreTo.Utils.Definicao.QtdMaximaFoto);
                                }
                                else
                                {
                                    var param = HttpUtility.ParseQueryString(mercadoria.CodigoBarras);

                                    lsFotos = new WS.ServiceWrapper(
                                        ConfigSistema
                                    ).GetFoto(
                                        mercadoria.DescricaoProduto,
                                        string.IsNullOrEmpty(param["ret"]) ? int.Parse(mercadoria.Referencia) : int.Parse(param["ret"]),
                                        mercadoria.CorMercadoria,
                                        mercadoria.ResumoTamanhoMercadoria,
                                        ElreTo.Utils.Definicao.QtdMaximaFoto
                                    );
                                }
                                if (lsFotos != null)
                                {
                                    var imgUrlSvgGenerico = Application.Current.Resources["img_generico"] as string;

                                    foreach (var itemFoto in lsFotos)
                                    {
                                        var url = new Uri(itemFoto);
                                        var file_path = url.AbsolutePath;
                                        var file_type = file_path.Substring(file_path.LastIndexOf(".") + 1);
                                        var file_name = file_path.Substring(file_path.LastIndexOf("/") + 1);

                                        if (imgUrlSvgGenerico != itemFoto && file_name != "png")
                                        {
                                            BaixarImagem(itemFoto, file_name, mercadoria.CodigoBarras.GetHashCode(), ElreTo.Utils.Definicao.QtdMaximaFoto);
                                        }
                                    }
                                }
                            }, Definicao.FALHA_REQUISAO);

                            var imgGenerico = new AnimationView
                            {
                                Animation = "produto_generico.json",
                                AutoPlay = true,
                                RepeatCount = -1,
                            };
                            imgGenerico.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
                            imgGenerico.SetBinding(Image.IsVisibleProperty, new Binding("CarregaFoto"));

                            RlyConteudo.Children.Add(imgGenerico, 0, 0);

                            GrdFoto.BindingContext = this;
                            
                            GrdMercadoria.IsVisible = true;
                            LtvEncontrada.IsVisible = false;
                            GrdInventario.IsVisible = false;
                            GrdAuditoria.IsVisible = false;
                            GrdPesquisa.IsVisible = false;

                            BtnAdicionar.IsVisible = false;
                            BtnEnviar.IsVisible = false;

                            if (TipoTela == Tela.Auditoria)
                            {
                                BtnConfirmarPesquisa.IsVisible = true;
                            }

                            BtnEncerrados.TranslationY = 100;

                            ListMercadoria.Margin = new Thickness(0, 265, 0, 0);

                            BtnConfirmarPesquisa.TranslationY = 100;
                            BtnConfirmarPesquisa.Scale = 5;
                            BtnConfirmarPesquisa.Opacity = 0.5;

                            ListMercadoria.ScaleX = 0.75;
                            ListMercadoria.ScaleY = 0.75;
                            ListMercadoria.Opacity = 0.25;

                            ListMecadoriaAnima.Clear();
                            ListMecadoriaAnima.Add(ListMercadoria);

                            var StLista = ListMecadoriaAnima.First();

                            await Task.Run(
                                async () =>
                                {
                                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                                         async () =>
                                         {
                                             List<Task> ltLista = new List<Task>();

                                             ltLista.Add(StLista.ScaleTo(1, 300, Easing.CubicInOut));
                                             ltLista.Add(StLista.FadeTo(1, 300, Easing.CubicInOut));

                                             ltLista.Add(BtnConfirmarPesquisa.FadeTo(1, 150, Easing.CubicInOut));
                                             ltLista.Add(BtnConfirmarPesquisa.TranslateTo(0, 0, 150, Easing.CubicInOut));
                                             ltLista.Add(BtnConfirmarPesquisa.ScaleTo(1, 150, Easing.CubicInOut));

                                             if (TipoTela == Tela.Inventario)
                                             {
                                                 ltLista.Add(BtnEncerrados.TranslateTo(0, 0, 150, Easing.CubicOut));
                                             }

                                             await Task.WhenAll(ltLista);

                                             MensagemHelper.OcultarLoading();
                                         }
                                    );
                                }
                            );
                        }
                        else
                        {
                            MensagemHelper.OcultarLoading();

                            if (TipoTela == Tela.Auditoria)
                            {
                                var imagemProduto = new Image
                                {
                                    Source = ImageSource.FromFile(maFoto.First().Foto),
                                    Margin = new Thickness(0),
                                    Aspect = Aspect.AspectFill,
                                };
                                imagemProduto.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];

                                RlyConteudo.Children.Add(imagemProduto, 0, 0);

                                GrdFoto.BindingContext = this;

                                GrdMercadoria.IsVisible = true;
                                LtvEncontrada.IsVisible = false;
                                GrdInventario.IsVisible = false;
                                GrdAuditoria.IsVisible = false;
                                GrdPesquisa.IsVisible = false;

                                if (TipoTela == Tela.Inventario)
                                {
                                    BtnConfirmarPesquisa.IsVisible = true;
                                }

                                BtnEncerrados.TranslationY = 100;

                                ListMercadoria.ItemsSource = new List<Mercadoria> { mercadoria };
                                ListMercadoria.Margin = new Thickness(0, 265, 0, 0);

                                BtnConfirmarPesquisa.TranslationY = 100;
                                BtnConfirmarPesquisa.Scale = 5;
                                BtnConfirmarPesquisa.Opacity = 0.5;

                                ListMercadoria.Scale = 0.75;
                                ListMercadoria.Opacity = 0.25;

                                ListMecadoriaAnima.Clear();
                                ListMecadoriaAnima.Add(ListMercadoria);

                                var StLista = ListMecadoriaAnima.First();

                                await Task.Run(
                                    async () =>
                                    {
                                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                                             async () =>
                                             {
                                                 List<Task> ltLista = new List<Task>();

                                                 ltLista.Add(StLista.ScaleTo(1, 300, Easing.CubicInOut));
                                                 ltLista.Add(StLista.FadeTo(1, 300, Easing.CubicInOut));

                                                 ltLista.Add(BtnConfirmarPesquisa.FadeTo(1, 150, Easing.CubicInOut));
                                                 ltLista.Add(BtnConfirmarPesquisa.TranslateTo(0, 0, 150, Easing.CubicInOut));
                                                 ltLista.Add(BtnConfirmarPesquisa.ScaleTo(1, 150, Easing.CubicInOut));

                                                 if (TipoTela == Tela.Inventario)
                                                 {
                                                     ltLista.Add(BtnEncerrados.TranslateTo(0, 0, 150, Easing.CubicOut));
                                                 }

                                                 await Task.WhenAll(ltLista);

                                                 MensagemHelper.OcultarLoading();
                                             }
                                        );
                                    }
                                );
                            }
                        }
                    }
                    else
                    {
                        MensagemHelper.OcultarLoading();
                    }
                }
            };
            BtnScannerAuditoria.Clicked += async (send, eve) =>
            {
                await Navigation.PushPopupAsync(new LeituraCameraPopUp((s=>{ }), VoltarBarras2, "inventário"));
            };

            BtnConfirmarPesquisa.Clicked += async (send, eve) =>
            {
                MensagemHelper.ExibirLoading(ConfigSistema);

                var sucesso = false;
                var etapa1 = Definicao.ExecutarFuncao(() => {
                    // The typed quantity is parsed with ToNumeroDecimal and added to the inventory
                    // held by ConfigSistema.
                    sucesso = ConfigSistema.Inventario.AdicionarMercadoria(TxtCodigoBarrasPesquisa.Text.IsNullOrEmpty(), TxtQuantidadeContada.Text.ToNumeroDecimal(), false)?.Sucesso == true;
                });

                MensagemHelper.OcultarLoading();
                if (etapa1 != Definicao.SUCESSO)
                {
                    await MensagemHelper.ExibirMensagem(ConfigSistema,
                        "Não foi possível incluir a mercadoria no inventário, tente novamente mais tarde.",
                        "Falha ao incluir mercadoria!",
                        "Ok",
                        "",
                        AlertLevel.Error);
                }
                else
                {
                    await Task.Run(
                        async () =>
                        {
                            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(
                                 async () =>
                                 {
                                     // The photo panel slides out before its content is cleared
                                     // and the found list slides back in.
                                     await Task.WhenAll(new List<Task> {
                                         GrdFoto.TranslateTo(-1400,GrdMercadoria.TranslationY,600,Easing.CubicIn)
                                     });

                                     LtvEncontrada.IsVisible = true;

                                     // Inventory and the other screens play the two sounds in
                                     // opposite cases.
                                     if (TipoTela == Tela.Inventario)
                                     {
                                         if (!string.IsNullOrEmpty(TxtCodigoBarrasPesquisa.Text.IsNullOrEmpty()))
                                             BarcodeType.Play();
                                         else
                                             SelectSound.Play();
                                     }
                                     else
                                     {
                                         if (!string.IsNullOrEmpty(TxtCodigoBarrasPesquisa.Text.IsNullOrEmpty()))
                                             SelectSound.Play();
                                         else
                                             BarcodeType.Play();
                                     }

                                     RlyConteudo.Children.Clear();
                                     GrdMercadoria.IsVisible = false;
                                     GrdPesquisa.IsVisible = false;

                                     await Task.WhenAll(new List<Task> {
                                         LtvEncontrada.TranslateTo(0,LtvEncontrada.TranslationY,450,Easing.CubicOut),
                                     });

                                     BtnEncerrados.TranslationY = 0;
                                     BtnAdicionar.TranslationY = 0;

                                     // 350 is the list offset for the list view. The detail view
                                     // sets it to 265.
                                     ListMercadoria.Margin = new Thickness(0, 350, 0, 0);

                                     BtnAdicionar.IsVisible = true;
                                     BtnEnviar.IsVisible = true;

                                     BtnConfirmarPesquisa.IsVisible = false;

                                     MensagemHelper.OcultarLoading();
                                 }
                            );
                        }
                    );
                }
            };
            BtnEnviar.Clicked += async (send, eve) =>
            {
                MensagemHelper.ExibirLoading(ConfigSistema);

                var result = await MensagemHelper.ExibirMensagem(ConfigSistema,
                    "Tem certeza que deseja enviar as mercadorias para o sistema?",
                    "Atenção",
                    "Sim, Enviar",
                    "Cancelar",
                    AlertLevel.Info);

                MensagemHelper.OcultarLoading();

                if (result)
                {
                    MensagemHelper.ExibirLoading(ConfigSistema);
                    var limpa = ElreTo.Utils.Definicao.ExecutarFuncao(async () =>
                    {
                        bool Continuar = true;
                        int skip = 0;
                        // Items go out in pages of 30. After each page, skip moves forward by
                        // limit whatever the reply was. The only exceptions are a FALHA or
                        // INVENTARIO_ENCERRADO reply, which return early.
                        int limit = 30;
                        string retorno = null;

                        while (Continuar)
                        {
                            var LsMercadoria = MercadoriaInventario.GetEnviar(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, skip, limit);

                            // Each row becomes an anonymous object, so the JSON property names are
                            // exactly IdEmpresa, IdInventario, ContagemAtual, DataHoraCriacao and
                            // QuantidadeContada. With ContagemAtual 1 the quantity comes from
                            // ContagemAnterior1. Any other value, such as 2, takes
                            // ContagemAnterior2.
                            var jaMercTemp = LsMercadoria.Select(f => new { f.IdEmpresa, f.IdInventario, f.ContagemAtual, DataHoraCriacao = f.DataCriacao, QuantidadeContada = f.ContagemAtual == 1 ? f.ContagemAnterior1.Quantidade : f.ContagemAnterior2.Quantidade });

                            EmpresaModel emp = EmpresaModel.Get();

                            retorno = await new ServiceWrapper(
                                ConfigSistema,
                                emp.CodigoApi
                            ).PostMeuErp(
                                "/inventario/salvar/mercadoria/v1",
                                JArray.FromObject(
                                    jaMercTemp
                                ).ToString()
                            );

                            // An empty or FALHA reply stops the upload at once. Rows from pages
                            // answered OK earlier in this loop keep their FlagEnviado mark.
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
                                // A closed inventory ends the upload. Local data is refreshed and
                                // the app then moves to InventarioPage. This move happens even
                                // when the refresh fails, because that error message does not
                                // return.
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

                                // The screen change is posted to the main thread, so it runs there
                                // whichever thread resumes after the awaits above.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    App.AlterarTela(new InventarioPage(ConfigSistema));
                                });
                                return;
                            }
                            else if ("OK".Equals(retorno))
                            {
                                // Only an OK reply marks the page's rows as sent and persists each
                                // one. A reply matching none of the three known strings leaves the
                                // rows unmarked, and the loop carries on with the next page.
                                foreach (var MercTemp in LsMercadoria)
                                {
                                    MercTemp.FlagEnviado = true;
                                    SQLiteHelper.InsertOrReplace(MercTemp);
                                }
                            }

                            skip += limit;

                            // A full page means more rows may follow, and a short page ends the
                            // loop. With 65 rows the pages hold 30, 30 and 5. With exactly 60
                            // rows, a third, empty page is still fetched and posted before the
                            // loop stops.
                            Continuar = LsMercadoria.Count >= limit;
                        }

                        await MensagemHelper.OcultarLoading();

                        // retorno holds only the reply to the last page sent, so this checks the
                        // final request alone.
                        if (retorno.Equals("OK"))
                        {
                            // The 300 ms delay puts the toast after the return to the inventory
                            // view has started.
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

                // Only the first four entries of TtkMensagemModal are cleared, matching the four
                // labels above. Any later entries keep their text.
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

            TtkModal.Tapped += async (send, eve) =>
            {
                BtnCancelar.IsVisible = false;
                BtnConfirmarModal.IsVisible = false;

                // The buttons hide and the modal fades out before its texts reset, so the modal
                // empties only once it is invisible.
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
            TxtCodigoBarrasPesquisa.Completed += async (send, eve) =>
            {
                await PesquisarPorCodigoBarras();
            };
            TxtCodigoBarrasAuditoria.Completed += async (send, eve) =>
            {
                await PesquisarPorCodigoBarras();
            };
            TxtCodigoBarrasInventario.Completed += async (send, eve) =>
            {
                BtnPesquisarInventario.Command.Execute(null);
            };

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Abriu HomePage");

            Content.PropertyChanged += (send, eve) =>
            {
                if (eve.PropertyName == "Parent")
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Fechou HomePage");
                }
            };
        }

        /// <summary>
        /// Camera callback. Only the search and audit screens take the scanned code. On the
        /// inventory screen it is dropped.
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

        public async Task AvaliarEntradaDoCodigoDeBarras(string barras , Entry t)
        {

                ISimpleAudioPlayer player = null;

                // With the search grid showing, BarcodeType plays outside audit and InvalidType
                // plays in audit. With the grid hidden, the roles swap. Either sound plays only
                // for a valid EAN-13.
                if (GrdPesquisa.IsVisible == true)
                {
                    if (TipoTela != Tela.Auditoria)
                    {
                        player = BarcodeType;
                    }
                    else if (TipoTela == Tela.Auditoria)
                    {
                        player = InvalidType;
                    }
                }
                else
                {
                    if (TipoTela != Tela.Auditoria)
                    {
                        player = InvalidType;
                    }
                    else if (TipoTela == Tela.Auditoria)
                    {
                        player = BarcodeType;
                    }
                }

                // Anything that is not EAN-13 shows the invalid-code message with the raw text and
                // starts no search.
                if (barras.IsEan13())
                {
                    player.Play();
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
                    await MensagemHelper.ExibirMensagem(ConfigSistema, $"Código de barras inválido: {barras}");
                }
        }

        /// <summary>
        /// Same routing as VoltarBarras2, but with no EAN-13 check and no sound.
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

                // All returns true for an empty sequence, so an empty entry counts as numeric and
                // gets the first message. The length test below is reached only by text that
                // contains a non-digit.
                bool numerico = numero.All(char.IsDigit);

                if (numerico)
                {
                    retorno = "Moeda no código de barras";
                    await MensagemHelper.ExibirMensagem(ConfigSistema, retorno);
                }
                else if (TxtCodigoBarrasInventario.Text.Length > 0)
                {
                    retorno = $"Código de barras inválido: {numero}";
                    await MensagemHelper.ExibirMensagem(ConfigSistema, retorno);
                }
            }
        }

        async void Atualizar()
        {
            // The embedded resource name is the default namespace, then the folder, then the file:
            // ElreTo.Resources.velocimetro.mp3.
            using (Stream stream = Application.Current.GetType().GetTypeInfo().Assembly.GetManifestResourceStream($"ElreTo.Resources.velocimetro.mp3"))
            {
                var player = CrossSimpleAudioPlayer.Current;
                player.Load(stream);
                player.Play();
            }
            // SetupApp(false) runs while the sound plays. The 500 ms wait below happens once, and
            // only if playback is still running after it returns.
            SQLiteHelper.SetupApp(false);

            if (CrossSimpleAudioPlayer.Current.IsPlaying)
            {
                await Task.Delay(500);
            }
        }
    }
}

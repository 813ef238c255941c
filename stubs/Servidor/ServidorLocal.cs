// Stand-in for the company's server: the web service of integration type 1 (/v2, /v5) and the ERP API of
// integration type 2, on one loopback port. Answers the paths the app calls from the seed data and keeps
// what the app posts.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace Servidor
{
    public class ServidorLocal : IDisposable
    {
        /// <summary>
        /// Cabeçalho com o código da API da empresa, credencial da integração tipo 2.
        /// </summary>
        public const string CABECALHO_API = "CodigoIntegracaoApi";

        // Caminhos da integração tipo 2 que exigem o código da API.
        private static readonly HashSet<string> RotasCredenciadas = new()
        {
            "GET /inventario/v1", "GET /mercadoria/integracao/elreto/v1", "POST /etiqueta/importar/salvar/v1",
            "POST /mercadoria/preco/salvar/v1", "POST /licenca/qrcode/v1", "POST /inventario/salvar/mercadoria/v1"
        };

        private static readonly (int, string) NaoEncontrado = (404, ""), NaoAutorizado = (401, "");

        private HttpListener listener;

        public Dados Dados { get; }

        public string Url { get; private set; }

        /// <summary>
        /// Cada pedido atendido: rota ("POST /v5/inventario/post") e corpo, na ordem de chegada.
        /// </summary>
        public List<(string Rota, string Corpo)> Recebidos { get; } = new();

        public ServidorLocal(Dados dados = null)
        {
            Dados = dados ?? Dados.Carregar();
        }

        /// <summary>
        /// Escuta em 127.0.0.1 (e localhost) na porta informada, ou numa livre com 0. Devolve a URL.
        /// </summary>
        public string Iniciar(int porta = 0)
        {
            if (porta == 0)
            {
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                porta = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
            }
            Url = $"http://127.0.0.1:{porta}";
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Prefixes.Add($"http://localhost:{porta}/");
            listener.Start();
            _ = Task.Run(Escutar);
            return Url;
        }

        public void Parar()
        {
            listener?.Close();
            listener = null;
        }

        public void Dispose() => Parar();

        private async Task Escutar()
        {
            var l = listener;
            while (l.IsListening)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = await l.GetContextAsync();
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => Atender(contexto));
            }
        }

        private void Atender(HttpListenerContext contexto)
        {
            var requisicao = contexto.Request;
            (int status, string texto) resposta;
            try
            {
                string corpo = new StreamReader(requisicao.InputStream).ReadToEnd();
                string rota = $"{requisicao.HttpMethod} {requisicao.Url.AbsolutePath.TrimEnd('/')}";
                lock (Dados)
                {
                    Recebidos.Add((rota, corpo));
                    resposta = Responder(rota, HttpUtility.ParseQueryString(requisicao.Url.Query), requisicao.Headers[CABECALHO_API], corpo);
                }
            }
            catch (Exception)
            {
                resposta = (400, "");
            }
            var bytes = Encoding.UTF8.GetBytes(resposta.texto);
            contexto.Response.StatusCode = resposta.status;
            contexto.Response.ContentType = resposta.texto.StartsWith("{") || resposta.texto.StartsWith("[") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            contexto.Response.ContentLength64 = bytes.Length;
            contexto.Response.OutputStream.Write(bytes);
            contexto.Response.Close();
        }

        private (int, string) Responder(string rota, NameValueCollection q, string codigoApi, string corpo)
        {
            var empresaApi = string.IsNullOrEmpty(codigoApi) ? null : Dados.Empresas.FirstOrDefault(e => e.CodigoApi == codigoApi);
            if (RotasCredenciadas.Contains(rota) && empresaApi == null)
                return NaoAutorizado;

            int idEmpresa = Inteiro(q["IdEmpresa"]);
            Empresa empresa;
            Mercadoria mercadoria;

            switch (rota)
            {
                // Integração tipo 1
                case "GET /v2/conexao/teste":
                    return Json(new { Status = "SUCESSO" });

                case "GET /v5/empresa":
                    return Dados.Empresas.Count == 0 ? NaoEncontrado : Json(new { lista = Dados.Empresas.Select(e => new { e.IdEmpresa, e.Cnpj, e.Fantasia, e.RazaoSocial }) });

                case "GET /v5/inventario":
                    var inventarios = Dados.Inventarios.Where(i => i.IdEmpresa == idEmpresa).Select(InventarioJson).ToList();
                    return inventarios.Count == 0 ? NaoEncontrado : Json(inventarios);

                case "GET /v5/mercadoria":
                    var mercadorias = Dados.Mercadorias.Where(m => m.IdEmpresa == idEmpresa).Select(MercadoriaJson).ToList();
                    return mercadorias.Count == 0 ? NaoEncontrado : Json(mercadorias);

                case "GET /v5/usuario/login":
                    var usuario = Dados.Usuarios.FirstOrDefault(u => u.IdEmpresa == idEmpresa && u.Login == q["Usuario"] && u.Senha == q["Senha"]);
                    return usuario == null ? NaoEncontrado : Json(new { usuario.IdUsuario, usuario.Nome });

                case "POST /v5/inventario/post":
                    return GravarContagens(Linhas(corpo).Select(n => Contagem(n)).ToList(), true);

                case "GET /v5/inventario/excluir":
                    var inventario = Dados.Inventarios.FirstOrDefault(i => i.IdEmpresa == idEmpresa && i.IdInventario == Inteiro(q["IdInventario"]));
                    if (inventario == null)
                        return NaoEncontrado;
                    if (inventario.StatusInventario == "E")
                        return (200, "INVENTARIO_ENCERRADO");
                    var exclusao = new Exclusao { IdEmpresa = idEmpresa, IdInventario = inventario.IdInventario, IdUsuario = Inteiro(q["IdUsuario"]), IdMercadoria = Inteiro(q["IdMercadoria"]), IdMercadoriaVariacao = Inteiro(q["IdMercadoriaVariacao"]), Quantidade = Numero(q["Quantidade"]) };
                    // Tira do inventário uma linha da mercadoria com essa quantidade, se o app chegou a enviá-la.
                    Dados.Contagens.Remove(Dados.Contagens.LastOrDefault(c => c.IdEmpresa == idEmpresa && c.IdInventario == exclusao.IdInventario && c.IdMercadoria == exclusao.IdMercadoria && c.IdMercadoriaVariacao == exclusao.IdMercadoriaVariacao && c.Qtd == exclusao.Quantidade));
                    Dados.Exclusoes.Add(exclusao);
                    return (200, "OK");

                case "POST /v5/etiqueta":
                    foreach (var n in Linhas(corpo))
                        Dados.Etiquetas.Add(new Etiqueta { IdEmpresa = Inteiro(n["IdEmpresa"]), IdUsuario = Inteiro(q["IdUsuario"]), IdMercadoria = Inteiro(n["IdMercadoria"]), IdMercadoriaVariacao = Inteiro(n["IdMercadoriaVariacao"]), QtdEtiquetas = Inteiro(n["QtdEtiquetas"]) });
                    return (200, "SUCESSO");

                case "POST /v5/mercadoria/preco":
                    mercadoria = Dados.Mercadorias.FirstOrDefault(m => m.IdEmpresa == idEmpresa && m.IdMercadoria == Inteiro(q["IdMercadoria"]) && m.IdMercadoriaVariacao == Inteiro(q["IdMercadoriaVariacao"]));
                    if (mercadoria == null)
                        return NaoEncontrado;
                    mercadoria.ValPreco = Numero(q["Preco"]);
                    return (200, "SUCESSO");

                // Consulta da empresa (ConfigPage.CarregarDadosAPI): pelo código da API, ou pelo CNPJ/CPF e e-mail
                case "GET /empresa/v1/integracao":
                    if (!string.IsNullOrEmpty(q["CodigoIntegracaoApi"]))
                    {
                        empresa = Dados.Empresas.FirstOrDefault(e => e.CodigoApi == q["CodigoIntegracaoApi"]);
                        if (empresa == null)
                            return NaoAutorizado;
                    }
                    else
                    {
                        empresa = Dados.Empresas.FirstOrDefault(e => e.Cnpj == q["CnpjCpf"]);
                        if (empresa == null)
                            return NaoEncontrado;
                        if (!string.Equals(empresa.Email, q["Email"], StringComparison.OrdinalIgnoreCase))
                            return (406, "");
                    }
                    return Json(new { empresa.IdOrganizacao, IdEmpresasOrganizacao = empresa.IdEmpresa, CodigoIntegracaoApi = empresa.CodigoApi, CnpjCpf = empresa.Cnpj, empresa.Fantasia, empresa.RazaoSocial, TipoLicenca = empresa.TipoLicenca.ToString() });

                // Integração tipo 2
                case "GET /empresa/v1/codigoapi":
                    empresa = Dados.Empresas.FirstOrDefault(e => e.CodigoApi == q["CodigoAPI"]);
                    return empresa == null ? NaoAutorizado : EmpresaJson(empresa);

                case "GET /empresa/v1/cnpjcpf":
                    empresa = Dados.Empresas.FirstOrDefault(e => e.Cnpj == q["CnpjCpf"]);
                    if (empresa == null)
                        return NaoEncontrado;
                    return string.Equals(empresa.Email, q["Email"], StringComparison.OrdinalIgnoreCase) ? EmpresaJson(empresa) : NaoAutorizado;

                case "GET /inventario/v1":
                    return Json(new { lista = Dados.Inventarios.Where(i => i.IdEmpresa == empresaApi.IdEmpresa).Select(InventarioJson) });

                case "GET /mercadoria/integracao/elreto/v1":
                    return Json(new { mercadoriaIntegracaoLista = Dados.Mercadorias.Where(m => m.IdEmpresa == empresaApi.IdEmpresa).Select(MercadoriaJson) });

                case "POST /etiqueta/importar/salvar/v1":
                    foreach (var n in Linhas(corpo))
                    {
                        int idVariacao = Inteiro(n["item1"]);
                        Dados.Etiquetas.Add(new Etiqueta { IdEmpresa = empresaApi.IdEmpresa, IdUsuario = Inteiro(q["IdUsuario"]), IdMercadoria = Dados.Mercadorias.FirstOrDefault(m => m.IdEmpresa == empresaApi.IdEmpresa && m.IdMercadoriaVariacao == idVariacao)?.IdMercadoria ?? 0, IdMercadoriaVariacao = idVariacao, QtdEtiquetas = Inteiro(n["item2"]), Preco = Numero(n["item3"]) });
                    }
                    return (200, "OK");

                case "POST /mercadoria/preco/salvar/v1":
                    // O lançamento envia valLiquido, a auditoria envia Preco.
                    var preco = Objeto(corpo);
                    mercadoria = Dados.Mercadorias.FirstOrDefault(m => m.IdEmpresa == empresaApi.IdEmpresa && m.IdMercadoriaVariacao == Inteiro(preco["IdMercadoriaVariacao"]));
                    if (mercadoria == null)
                        return NaoEncontrado;
                    mercadoria.ValPreco = Numero(preco["valLiquido"] ?? preco["Preco"]);
                    return (200, "OK");

                case "POST /licenca/qrcode/v1":
                    Dados.Licencas.Add(new Licenca { IdEmpresa = empresaApi.IdEmpresa, QRCode = (string)Objeto(corpo)["QRCode"] });
                    return (200, "OK");

                case "POST /inventario/salvar/mercadoria/v1":
                    return GravarContagens(Linhas(corpo).Select(n => Contagem(n, empresaApi.IdEmpresa)).ToList(), false);
            }
            return NaoEncontrado;
        }

        /// <summary>
        /// Grava as linhas contadas se todos os inventários existem e estão abertos. Com substituir, a linha
        /// reenviada (mesma contagem, sequência e mercadoria) toma o lugar da anterior.
        /// </summary>
        private (int, string) GravarContagens(List<Contagem> linhas, bool substituir)
        {
            foreach (var l in linhas)
            {
                var inventario = Dados.Inventarios.FirstOrDefault(i => i.IdEmpresa == l.IdEmpresa && i.IdInventario == l.IdInventario);
                if (inventario == null)
                    return NaoEncontrado;
                if (inventario.StatusInventario == "E")
                    return (200, "INVENTARIO_ENCERRADO");
            }
            foreach (var l in linhas)
            {
                if (substituir)
                    Dados.Contagens.RemoveAll(c => c.IdEmpresa == l.IdEmpresa && c.IdInventario == l.IdInventario && c.IdContagem == l.IdContagem && c.IdSequencia == l.IdSequencia && c.IdMercadoria == l.IdMercadoria && c.IdMercadoriaVariacao == l.IdMercadoriaVariacao);
                Dados.Contagens.Add(l);
            }
            return (200, "OK");
        }

        /// <summary>
        /// Linha contada: as chaves de MercadoriaInventario (tipo 1) ou as do envio do tipo 2
        /// (ContagemAtual, DataHoraCriacao, QuantidadeContada).
        /// </summary>
        private static Contagem Contagem(JsonNode n, int? idEmpresa = null) => new()
        {
            IdEmpresa = idEmpresa ?? Inteiro(n["IdEmpresa"]),
            IdInventario = Inteiro(n["IdInventario"]),
            IdContagem = Inteiro(n["IdContagem"] ?? n["ContagemAtual"]),
            IdSequencia = Inteiro(n["IdSequencia"]),
            IdMercadoria = Inteiro(n["IdMercadoria"]),
            IdMercadoriaVariacao = Inteiro(n["IdMercadoriaVariacao"]),
            IdUsuario = Inteiro(n["IdUsuario"]),
            Qtd = Numero(n["Qtd"] ?? n["QuantidadeContada"]),
            DataHora = (n["DataHora"] ?? n["DataHoraCriacao"])?.GetValue<DateTime>() ?? DateTime.Now
        };

        private static object InventarioJson(Inventario i) => new
        {
            idinventario = i.IdInventario,
            idempresa = i.IdEmpresa,
            descricao = i.Descricao,
            idlocalestoque = i.IdLocalEstoque,
            descricaolocalestoque = i.DescricaoLocalEstoque,
            statusinventario = i.StatusInventario,
            contagematual = i.ContagemAtual,
            statuscontagem = i.StatusContagem,
            datahora = i.DataHora,
            iddocumento = i.IdDocumento
        };

        private static object MercadoriaJson(Mercadoria m) => new
        {
            idmercadoria = m.IdMercadoria,
            idmercadoriavariacao = m.IdMercadoriaVariacao,
            descricao = m.Descricao,
            codigobarras = m.CodigoBarras,
            embalagem = m.Embalagem,
            valpreco = m.ValPreco,
            qtdsaldo = m.QtdSaldo
        };

        private static (int, string) EmpresaJson(Empresa e) => Json(new { idOrganizacao = e.IdOrganizacao, idEmpresa = e.IdEmpresa, cnpjCpf = e.Cnpj, fantasia = e.Fantasia, razaoSocial = e.RazaoSocial, codigoAPI = e.CodigoApi });

        private static readonly JsonSerializerOptions Legivel = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static (int, string) Json(object objeto) => (200, JsonSerializer.Serialize(objeto, Legivel));

        private static readonly JsonNodeOptions SemCaixa = new() { PropertyNameCaseInsensitive = true };

        private static JsonNode Objeto(string corpo) => JsonNode.Parse(corpo, SemCaixa);

        private static JsonArray Linhas(string corpo) => Objeto(corpo).AsArray();

        private static int Inteiro(string texto) => int.TryParse(texto, out int n) ? n : 0;

        private static int Inteiro(JsonNode n) => n == null ? 0 : (int)Numero(n);

        // O app monta a query com o decimal na cultura do aparelho ("12,5" em pt-BR).
        private static decimal Numero(string texto) => decimal.Parse(texto.Replace(',', '.'), CultureInfo.InvariantCulture);

        private static decimal Numero(JsonNode n) => n == null ? 0 : n.GetValueKind() == JsonValueKind.String ? Numero((string)n) : n.GetValue<decimal>();
    }
}

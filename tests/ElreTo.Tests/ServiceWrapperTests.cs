/*
 * Runs ServiceWrapper against the stub company server of a freshly launched Aparelho, which xUnit
 * builds per test and disposes afterwards, so a price posted in one test stays within it. Every
 * call returns a task that Esperar completes by pumping Hospedeiro on the test thread. The tests
 * expect either the response body or a status marker back, and expect a price sent by either route
 * to show in the next read.
 */
using ElreTo.Models;
using ElreTo.WS;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ElreTo.Tests
{
    /// <summary>
    /// ServiceWrapper contra o servidor da empresa (stubs/Servidor), com o app iniciado, como no aparelho (o handler
    /// HTTP vem da cabeça Android).
    /// </summary>
    public class ServiceWrapperTests : IDisposable
    {
        private readonly Aparelho aparelho = new Aparelho().Lancar();
        private readonly ConfigSistemaModel config;
        private readonly string host;

        public ServiceWrapperTests()
        {
            // Host como se digita na configuração, sem esquema.
            host = aparelho.Servidor.Url.Substring("http://".Length);
            config = new ConfigSistemaModel { Host = host, IdEmpresa = 1, IdUsuario = 1 };
        }

        public void Dispose() => aparelho.Dispose();

        /// <summary>
        /// O teste é a thread principal do aparelho: ela anda até a chamada terminar, como no app.
        /// </summary>
        private static T Esperar<T>(Task<T> tarefa)
        {
            // Result is read only once IsCompleted is true, so it never blocks the thread doing
            // the pumping.
            Hospedeiro.Processar(() => tarefa.IsCompleted);
            return tarefa.Result;
        }

        [Fact]
        public void DevolveOCorpoOuOMarcadorDaResposta()
        {
            var sw = new ServiceWrapper(config, "");
            var encerrado = new MercadoriaInventario { IdEmpresa = 1, IdInventario = 102, IdContagem = 2, IdSequencia = 1, IdMercadoria = 1, IdMercadoriaVariacao = 11, Qtd = 3, DataHora = DateTime.Now };

            // The connection test answers with a JSON body, whose Status field is checked here.
            Assert.Equal("SUCESSO", JObject.Parse(Esperar(sw.Get(host, "/v2/conexao/teste")))["Status"].Value<string>());
            Assert.Equal("INVENTARIO_ENCERRADO", Esperar(sw.PostUsingMercadoria(host, "/v5/inventario/post", new List<MercadoriaInventario> { encerrado })));
            Assert.Equal("NAO_ENCONTRADO", Esperar(sw.Get(host, "/v5/inventario?IdEmpresa=99")));
            Assert.Equal("UNAUTHORIZED", Esperar(new ServiceWrapper(config, "CODIGO-ERRADO").GetMeuERp("/inventario/v1")));
            // Sem a lista no corpo o servidor responde 400.
            Assert.Equal("FALHA", Esperar(sw.Post(host, "/v5/inventario/post")));
            // Once the server stops, the same call is expected to yield an empty string instead of
            // throwing.
            aparelho.Servidor.Parar();
            Assert.Equal("", Esperar(sw.Get(host, "/v2/conexao/teste")));
        }

        [Fact]
        public void PrecoEnviadoApareceNaLeituraSeguinte()
        {
            var sw = new ServiceWrapper(config, "");
            Assert.Equal("SUCESSO", Esperar(sw.Post(host, "/v5/mercadoria/preco?IdEmpresa=1&IdUsuario=1&IdMercadoria=2&IdMercadoriaVariacao=21&Preco=9.99")));
            // The array uses lowercase field names; variation 21 is the one priced above.
            var feijao = JArray.Parse(Esperar(sw.Get(host, "/v5/mercadoria?IdEmpresa=1"))).First(m => m["idmercadoriavariacao"].Value<int>() == 21);
            Assert.Equal(9.99m, feijao["valpreco"].Value<decimal>());

            var erp = new ServiceWrapper(config, "BP-7F3A-2C91");
            // This route takes the body as a JSON string and is read back through the integration
            // list.
            Assert.Equal("OK", Esperar(erp.PostMeuErp("/mercadoria/preco/salvar/v1", JObject.FromObject(new { idMercadoriaVariacao = 31, valLiquido = 19.5m }).ToString())));
            var cafe = JObject.Parse(Esperar(erp.GetMeuERp("/mercadoria/integracao/elreto/v1/")))["mercadoriaIntegracaoLista"].First(m => m["idmercadoriavariacao"].Value<int>() == 31);
            Assert.Equal(19.5m, cafe["valpreco"].Value<decimal>());
        }
    }
}

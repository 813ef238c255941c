/*
 * Keeps one shared SQLite connection and refreshes local tables from remote web services. Criar
 * must run first: it opens the database at a platform-supplied path and creates the tables, and
 * every other database call goes through Conexao. The write wrappers lock on that connection and
 * turn any exception into a log entry and a -1 result. The refresh methods fetch JSON through
 * ServiceWrapper, call the model's Excluir, map each item to a model and bulk insert it with
 * InsertAll, returning Definicao codes. AtualizarDados and AtualizarDadosMeuErp chain the
 * inventory and merchandise steps for two service flavours behind a loading indicator.
 */
using ElreTo.Models;
using ElreTo.WS;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElreTo.Utils
{
    class SQLiteHelper
    {
        /// <summary>
        /// Static and shared by every caller; it is null until Criar succeeds and also serves as
        /// the lock object for the write wrappers.
        /// </summary>
        public static SQLiteConnection Conexao { get; set; }

        public static void Criar()
        {
            try
            {
                // The path comes from the platform's IFileHelper through DependencyService. A
                // failure in this block is only logged, so Conexao may stay null or end up with
                // only some tables created.
                Conexao = new SQLiteConnection(DependencyService.Get<Interfaces.IFileHelper>().GetLocalFilePath());
                // sqlite-net's CreateTable creates a table when it is missing and, for an existing
                // one, adds columns for newly mapped properties.
                Conexao.CreateTable<ConfigImpressoraModel>();
                Conexao.CreateTable<ConfigSistemaModel>();
                Conexao.CreateTable<EmpresaModel>();
                Conexao.CreateTable<InventarioModel>();
                Conexao.CreateTable<LicencaModel>();
                Conexao.CreateTable<LogModel>();
                Conexao.CreateTable<MercadoriaModel>();
                Conexao.CreateTable<MercadoriaAuditoria>();
                Conexao.CreateTable<MercadoriaInventario>();
            }
            catch (System.Exception ex)
            {
                Logger.Erro(ex, "SQLiteHelper", "Criar -> " + ex.Message);
            }
        }

        /// <summary>
        /// Returns sqlite-net's affected-row count, or -1 after logging a failure. That includes
        /// the ArgumentNullException lock throws when Criar never set Conexao.
        /// </summary>
        public static int InsertOrReplace(object table)
        {
            try
            {
                // The lock serializes access from different threads, such as the Task.Run body in
                // AtualizarDadosMeuErp whose steps end in InsertAll.
                lock (Conexao)
                {
                    return Conexao.InsertOrReplace(table);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Erro(ex, "SQLiteHelper", "InsertOrReplace -> " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Same locking and -1 contract as InsertOrReplace.
        /// </summary>
        public static int Insert(object table)
        {
            try
            {
                lock (Conexao)
                {
                    return Conexao.Insert(table);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Erro(ex, "SQLiteHelper", "Insert -> " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// An empty sequence inserts nothing and returns 0. The refresh methods count that as
        /// success, since they only test for a negative result.
        /// </summary>
        internal static int InsertAll(IEnumerable table)
        {
            try
            {
                lock (Conexao)
                {
                    return Conexao.InsertAll(table);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Erro(ex, "SQLiteHelper", "InsertAll -> " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// sqlite-net matches the row by the object's mapped primary key; any exception gives -1 as
        /// in the other wrappers.
        /// </summary>
        public static int Delete(object table)
        {
            try
            {
                lock (Conexao)
                {
                    return Conexao.Delete(table);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Erro(ex, "SQLiteHelper", "Delete -> " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Refreshes inventories and then merchandise from the service at configSistema.Host,
        /// stopping at the first result other than SUCESSO and returning that code unchanged. A
        /// NAO_ENCONTRADO from inventories therefore reaches the caller, and merchandise is not
        /// refreshed. Companies are not refreshed here.
        /// </summary>
        public static async Task<int> AtualizarDados(ConfigSistemaModel configSistema)
        {
            try
            {
                await MensagemHelper.ExibirLoading("Atualizando...");

                int retorno = await AtualizarInventarios(configSistema);
	            // Every exit hides the loading indicator opened above, the catch included.
	            if (retorno != Definicao.SUCESSO)
	            {
		            await MensagemHelper.OcultarLoading();
		            return retorno;
	            }
				
				retorno = await AtualizarMercadorias(configSistema);
	            if (retorno != Definicao.SUCESSO)
	            {
		            await MensagemHelper.OcultarLoading();
		            return retorno;
	            }

                await MensagemHelper.OcultarLoading();
                return Definicao.SUCESSO;
            }
            catch (System.Exception ex)
            {
                await MensagemHelper.OcultarLoading();
                Logger.Erro(ex, "AtualizarDados", "ElreTo - Mobile -  Erro ao atualizar dados -> " + ex.Message);
                return Definicao.FALHA;
            }
        }

        /// <summary>
        /// Expects an object whose lista array holds IdEmpresa, Cnpj, Fantasia and RazaoSocial for
        /// each company.
        /// </summary>
        public static async Task<int> AtualizarEmpresas(ConfigSistemaModel configSistema)
        {
            // The request sits outside the try, so an exception from Get reaches the caller
            // instead of becoming FALHA.
            var url = await new ServiceWrapper(configSistema, "").Get(configSistema.Host, "/v5/empresa");

            // The body is checked against sentinel strings before parsing. Exact NAO_ENCONTRADO
            // maps to that code, and an empty body or one containing FALHA maps to FALHA.
            if (url.Equals("NAO_ENCONTRADO"))
            {
                return Definicao.NAO_ENCONTRADO;
            }
            if (url.Contains("FALHA") || url.Length == 0)
            {
                return Definicao.FALHA;
            }

            try
            {
                // Excluir runs before parsing, and nothing undoes it if a later field read or
                // InsertAll fails.
                EmpresaModel.Excluir();
                var lista = new List<EmpresaModel>();
                var objLista = JObject.Parse(url);
                var listaJson = objLista["lista"];

                foreach (var itemJson in listaJson)
                {
                    var objEmpresa = new EmpresaModel();

                    // IdOrganizacao and CodigoApi are not read from this response and get fixed
                    // values. The MeuErp methods pass empresa.CodigoApi to ServiceWrapper.
                    objEmpresa.IdOrganizacao = 0;
                    // A missing or mistyped field throws, and the catch turns the whole batch into
                    // FALHA.
                    objEmpresa.IdEmpresa = itemJson["IdEmpresa"].Value<int>();
                    objEmpresa.CnpjCpf = itemJson["Cnpj"].Value<string>();
                    objEmpresa.Fantasia = itemJson["Fantasia"].Value<string>();
                    objEmpresa.RazaoSocial = itemJson["RazaoSocial"].Value<string>();
                    objEmpresa.CodigoApi = string.Empty;

                    lista.Add(objEmpresa);
                }

                // InsertAll signals failure only as a negative count.
                if (InsertAll(lista) < 0)
                    return Definicao.FALHA;
            }
            catch (System.Exception ex)
            {
                Logger.Erro(ex, "AtualizarEmpresas", "ElreTo - Mobile -  Erro ao atualizar empresas -> " + ex.Message);
                return Definicao.FALHA;
            }

            return Definicao.SUCESSO;
        }

        /// <summary>
        /// Unlike the company response, this body must be a top-level JSON array, and it is
        /// requested with the configured IdEmpresa in the query string.
        /// </summary>
        public static async Task<int> AtualizarInventarios(ConfigSistemaModel configSistema)
        {
            var url = await new ServiceWrapper(configSistema, "").Get(configSistema.Host, $"/v5/inventario?IdEmpresa={configSistema.IdEmpresa}");

            if (url.Equals("NAO_ENCONTRADO"))
            {
                return Definicao.NAO_ENCONTRADO;
            }
            if (url.Contains("FALHA") || url.Length == 0)
            {
                return Definicao.FALHA;
            }
            
            try
            {
                InventarioModel.Excluir();
                var lista = new List<InventarioModel>();
                var itensJson = JArray.Parse(url);
                foreach (var itemJson in itensJson)
                {
                    var inventario = new InventarioModel();
                    inventario.Id = itemJson["idinventario"].Value<int>();
                    inventario.IdEmpresa = itemJson["idempresa"].Value<int>();
                    inventario.Descricao = itemJson["descricao"].Value<string>();
                    inventario.IdLocalEstoque = itemJson["idlocalestoque"].Value<int>();
                    inventario.DescricaoLocalEstoque = itemJson["descricaolocalestoque"].Value<string>();
                    inventario.StatusInventario = itemJson["statusinventario"].Value<string>();
                    inventario.ContagemAtual = itemJson["contagematual"].Value<int>();
                    inventario.StatusContagem = itemJson["statuscontagem"].Value<string>();
                    // datahora is optional: a missing or empty value leaves DataHora at its
                    // default instead of failing the parse.
                    if (!string.IsNullOrEmpty(itemJson["datahora"]?.ToString()))
                    {
                        inventario.DataHora = itemJson["datahora"].Value<DateTime>();
                    }
                    inventario.IdDocumento = itemJson["iddocumento"].Value<int>();

                    lista.Add(inventario);
                }
                if (InsertAll(lista) < 0)
                    return Definicao.FALHA;
            }
            catch (System.Exception ex)
            {
                Logger.Erro(ex, "AtualizarInventarios", "ElreTo - Mobile -  Erro ao atualizar inventarios -> " + ex.Message);
                return Definicao.FALHA;
            }

            return Definicao.SUCESSO;
        }

        /// <summary>
        /// Follows the AtualizarInventarios flow for merchandise, with two differences. The outer
        /// try also catches exceptions from the web request, and only a body that is exactly FALHA,
        /// not one merely containing it, counts as failure.
        /// </summary>
        public static async Task<int> AtualizarMercadorias(ConfigSistemaModel configSistema)
        {
	        try
			{
				var url = await new ServiceWrapper(configSistema, "").Get(configSistema.Host, $"/v5/mercadoria?IdEmpresa={configSistema.IdEmpresa}");

				if (url.Equals("NAO_ENCONTRADO"))
				{
					return Definicao.NAO_ENCONTRADO;
				}
				if (url.Equals("FALHA") || url.Length == 0)
				{
					return Definicao.FALHA;
				}

				try
				{
					MercadoriaModel.Excluir();
					var lista = new List<MercadoriaModel>();
					var itensJson = JArray.Parse(url);
					foreach (var itemJson in itensJson)
					{
						var mercadoria = new MercadoriaModel();
						mercadoria.IdMercadoria = itemJson["idmercadoria"].Value<int>();
						mercadoria.IdMercadoriaVariacao = itemJson["idmercadoriavariacao"].Value<int>();
						// IdEmpresa comes from the configuration rather than the JSON item, and
						// qtdsaldo feeds Estoque.
						mercadoria.IdEmpresa = configSistema.IdEmpresa;
						mercadoria.Descricao = itemJson["descricao"].Value<string>();
						mercadoria.CodigoBarras = itemJson["codigobarras"].Value<string>();
						mercadoria.Embalagem = itemJson["embalagem"].Value<string>();
						mercadoria.ValPreco = itemJson["valpreco"].Value<decimal>();
						mercadoria.Estoque = itemJson["qtdsaldo"].Value<decimal>();

						if (!string.IsNullOrEmpty(itemJson["codigobarras"]?.Value<string>()))
						{
							mercadoria.CodigoBarras = itemJson["codigobarras"].Value<string>();
						}

						lista.Add(mercadoria);
					}
					if (InsertAll(lista) < 0)
						return Definicao.FALHA;
				}
				catch (System.Exception ex)
				{
					Logger.Erro(ex, "AtualizarMercadorias", "ElreTo - Mobile -  Erro ao atualizar mercadoria -> " + ex.Message);
					return Definicao.FALHA;
				}

				return Definicao.SUCESSO;
			}
	        catch (Exception ex)
	        {
		        Logger.Erro(ex, "AtualizarMercadorias", "ElreTo - Mobile -  Erro ao atualizar mercadoria -> " + ex.Message);
		        return Definicao.FALHA;
	        }
        }

        /// <summary>
        /// Reads the stored company with EmpresaModel.Get and uses its CodigoApi for both requests.
        /// Any failing step collapses to FALHA, so callers cannot tell UNAUTHORIZED or
        /// NAO_ENCONTRADO apart.
        /// </summary>
        public static async Task<int> AtualizarDadosMeuErp(ConfigSistemaModel configSistema)
        {
            try
            {
                await MensagemHelper.ExibirLoading("Atualizando...");

                int resultado = Definicao.SUCESSO;
                // The steps run on a thread-pool task. resultado is captured by the lambda, and
                // its return statements only leave the lambda, so the method returns the flag
                // after the await. An exception inside the lambda propagates through the await to
                // the catch below.
                await Task.Run(async () =>
                {
                    // A null company makes the next call throw on empresa.CodigoApi, which ends in
                    // the outer catch as FALHA.
                    var empresa = EmpresaModel.Get();

                    int retorno = await AtualizarInventariosMeuErp(empresa, configSistema);
                    if (retorno != Definicao.SUCESSO)
                    {
                        await MensagemHelper.OcultarLoading();
                        resultado = Definicao.FALHA;
                        return;
                    }

                    retorno = await AtualizarMercadoriasMeuErp(empresa, configSistema);
                    if (retorno != Definicao.SUCESSO)
                    {
                        await MensagemHelper.OcultarLoading();
                        resultado = Definicao.FALHA;
                        return;
                    }

                    await MensagemHelper.OcultarLoading();
                });
                return resultado;
            }
            catch (System.Exception ex)
            {
                await MensagemHelper.OcultarLoading();
                Logger.Erro(ex, "AtualizarDadosMeuErp", "ElreTo - Mobile -  Erro ao atualizar dados -> " + ex.Message);
                return Definicao.FALHA;
            }
        }

        /// <summary>
        /// Calls GetMeuERp with the company's CodigoApi. The body must be an object with a lista
        /// array, and because the request sits outside the try, its exceptions reach the caller.
        /// </summary>
        public static async Task<int> AtualizarInventariosMeuErp(EmpresaModel empresa, ConfigSistemaModel configSistema)
        {
            var url = await new ServiceWrapper(configSistema, empresa.CodigoApi).GetMeuERp("/inventario/v1");

            // Empty, UNAUTHORIZED, FALHA and NAO_ENCONTRADO responses all become FALHA; none is
            // passed through.
            if (string.IsNullOrEmpty(url) || ("UNAUTHORIZED").Equals(url) || ("FALHA").Equals(url) || ("NAO_ENCONTRADO").Equals(url))
            {
                return Definicao.FALHA;
            }

            try
            {
                InventarioModel.Excluir();
                var lista = new List<InventarioModel>();
                var objLista = JObject.Parse(url);
                var listaJson = objLista["lista"];

                foreach (var itemJson in listaJson)
                {
                    var inventario = new InventarioModel();

                    inventario.Id = itemJson["idinventario"].Value<int>();
                    inventario.IdEmpresa = itemJson["idempresa"].Value<int>();
                    inventario.Descricao = itemJson["descricao"].Value<string>();
                    inventario.IdLocalEstoque = itemJson["idlocalestoque"].Value<int>();
                    inventario.DescricaoLocalEstoque = itemJson["descricaolocalestoque"].Value<string>();
                    inventario.StatusInventario = itemJson["statusinventario"].Value<string>();
                    inventario.ContagemAtual = itemJson["contagematual"].Value<int>();
                    inventario.StatusContagem = itemJson["statuscontagem"].Value<string>();
                    if (!string.IsNullOrEmpty(itemJson["datahora"]?.ToString()))
                    {
                        inventario.DataHora = itemJson["datahora"].Value<DateTime>();
                    }
                    inventario.IdDocumento = itemJson["iddocumento"].Value<int>();

                    lista.Add(inventario);
                }

                if (InsertAll(lista) < 0)
                    return Definicao.FALHA;
            }
            catch (System.Exception ex)
            {
                Logger.Erro(ex, "AtualizarInventariosMeuErp", "ElreTo - Mobile -  Erro ao atualizar inventarios -> " + ex.Message);
                return Definicao.FALHA;
            }

            return Definicao.SUCESSO;
        }

        /// <summary>
        /// Follows the inventory step, except that items are read from mercadoriaIntegracaoLista
        /// and the request itself is inside the outer try.
        /// </summary>
        public static async Task<int> AtualizarMercadoriasMeuErp(EmpresaModel empresa, ConfigSistemaModel configSistema)
        {
            try
            {
                var url = await new ServiceWrapper(configSistema, empresa.CodigoApi).GetMeuERp("/mercadoria/integracao/elreto/v1/");

                if (string.IsNullOrEmpty(url) || ("UNAUTHORIZED").Equals(url) || ("FALHA").Equals(url) || ("NAO_ENCONTRADO").Equals(url))
                {
                    return Definicao.FALHA;
                }

                try
                {
                    MercadoriaModel.Excluir();
                    var lista = new List<MercadoriaModel>();
                    var objLista = JObject.Parse(url);
                    var listaJson = objLista["mercadoriaIntegracaoLista"];

                    foreach (var itemJson in listaJson)
                    {
                        var mercadoria = new MercadoriaModel();

                        mercadoria.IdMercadoria = itemJson["idmercadoria"].Value<int>();
                        mercadoria.IdMercadoriaVariacao = itemJson["idmercadoriavariacao"].Value<int>();
                        // IdEmpresa is taken from the stored company, not from the item.
                        mercadoria.IdEmpresa = empresa.IdEmpresa;
                        mercadoria.Descricao = itemJson["descricao"].Value<string>();
                        mercadoria.CodigoBarras = itemJson["codigobarras"].Value<string>();
                        mercadoria.Embalagem = itemJson["embalagem"].Value<string>();
                        mercadoria.ValPreco = itemJson["valpreco"].Value<decimal>();
                        mercadoria.Estoque = itemJson["qtdsaldo"].Value<decimal>();

                        lista.Add(mercadoria);
                    }

                    if (InsertAll(lista) < 0)
                        return Definicao.FALHA;
                }
                catch (System.Exception ex)
                {
                    Logger.Erro(ex, "AtualizarMercadoriasMeuErp", "ElreTo - Mobile -  Erro ao atualizar mercadoria -> " + ex.Message);
                    return Definicao.FALHA;
                }

                return Definicao.SUCESSO;
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, "AtualizarMercadoriasMeuErp", "ElreTo - Mobile -  Erro ao atualizar mercadoria -> " + ex.Message);
                return Definicao.FALHA;
            }
        }
    }
}

/*
 * Stores counted merchandise entries for an inventory count in a local SQLite table and reads them
 * back. The entries are filtered by company, inventory and count, with `FlagExcluido` and
 * `FlagEnviado` marking soft-deleted and already-sent rows. Every query locks the shared
 * `Utils.SQLiteHelper.Conexao` connection, so calls from different threads run one at a time.
 * Failures are logged and turned into fallback values rather than thrown. `ExcluirTotalServidor`
 * is the only member that talks to the server instead of the local table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElreTo.Models
{
    /// <summary>
    /// Maps the class to the "mercadoria_inventario" table; the SQLite attributes make `Id` an
    /// auto-incremented primary key assigned on insert.
    /// </summary>
    [SQLite.Table("mercadoria_inventario")]
    public class MercadoriaInventario
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }
        public int IdEmpresa { get; set; }
        public int IdMercadoria { get; set; }
        public int IdMercadoriaVariacao { get; set; }
        public int IdSequencia { get; set; }
        public int IdInventario { get; set; }
        public int IdContagem { get; set; }
        public int IdUsuario { get; set; }
        public DateTime DataHora { get; set; }
        public string Descricao { get; set; }
        public string CodigoBarras { get; set; }
        public decimal Qtd { get; set; }
        /// <summary>
        /// Set on entries that have been sent; `GetEnviar` and `GetMercadoria` return only rows
        /// where it is still false.
        /// </summary>
        public bool FlagEnviado { get; set; }
        /// <summary>
        /// Marks a row as deleted without removing it, so normal reads skip it while `GetExcluidos`
        /// can still list it.
        /// </summary>
        public bool FlagExcluido { get; set; }

        /// <summary>
        /// Returns all non-deleted entries of one count, or null if the query fails, so callers
        /// must tell a failure apart from an empty list.
        /// </summary>
        public static List<MercadoriaInventario> Get(int idEmpresa, int idInventario, int idContagem)
        {
            try
            {
                lock (Utils.SQLiteHelper.Conexao)
                {
                    // Sorting on the bool puts unsent rows (false) before sent ones, and newer
                    // rows come first within each group. For example, an unsent row from 10:00
                    // comes before an unsent row from 09:00, and both come before any sent row.
                    return Utils.SQLiteHelper.Conexao.Table<MercadoriaInventario>().Select(i => i).Where(c => c.IdEmpresa == idEmpresa && c.IdInventario == idInventario && c.IdContagem == idContagem && c.FlagExcluido == false).OrderBy(c => c.FlagEnviado).ThenByDescending(c => c.DataHora).ToList();
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Erro(ex, "MercadoriaInventario", "Get(int idEmpresa, int idInventario, int idContagem) -> " + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Paged form of `Get`, taking `skip` rows and then at most `limit` rows; it returns null
        /// on error.
        /// </summary>
        public static List<MercadoriaInventario> Get(int idEmpresa, int idInventario, int idContagem, int skip, int limit)
        {
            try
            {
                lock (Utils.SQLiteHelper.Conexao)
                {
                    return Utils.SQLiteHelper.Conexao.Table<MercadoriaInventario>().Select(i => i).Where(c => c.IdEmpresa == idEmpresa && c.IdInventario == idInventario && c.IdContagem == idContagem && c.FlagExcluido == false).Skip(skip).Take(limit).OrderBy(c => c.FlagEnviado).ThenByDescending(c => c.DataHora).ToList();
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Erro(ex, "MercadoriaInventario", "Get(int idEmpresa, int idInventario, int idContagem, int skip, int limit) -> " + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Lists non-deleted entries of the count that are not yet flagged as sent, paged by `skip`
        /// and `limit`; it returns null on error.
        /// </summary>
        public static List<MercadoriaInventario> GetEnviar(int idEmpresa, int idInventario, int idContagem, int skip, int limit)
        {
            try
            {
                lock (Utils.SQLiteHelper.Conexao)
                {
                    return Utils.SQLiteHelper.Conexao.Table<MercadoriaInventario>().Select(i => i).Where(c => c.IdEmpresa == idEmpresa && c.IdInventario == idInventario && c.IdContagem == idContagem && c.FlagExcluido == false && c.FlagEnviado == false).Skip(skip).Take(limit).OrderBy(c => c.FlagEnviado).ThenByDescending(c => c.DataHora).ToList();
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Erro(ex, "MercadoriaInventario", "Get(int idEmpresa, int idInventario, int idContagem, int skip, int limit) -> " + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Computes the next `IdSequencia` as one more than the highest among the count's
        /// non-deleted rows. For example, if the highest is 7, it returns 8.
        /// </summary>
        public static int GetNextIdSequencia(int idEmpresa, int idInventario, int idContagem)
        {
            try
            {
                lock (Utils.SQLiteHelper.Conexao)
                {
                    return Utils.SQLiteHelper.Conexao.Table<MercadoriaInventario>().Select(i => i).Where(c => c.IdEmpresa == idEmpresa && c.IdInventario == idInventario && c.IdContagem == idContagem && c.FlagExcluido == false).Max(c => c.IdSequencia) + 1;
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Erro(ex, "MercadoriaInventario", "GetNextIdSequencia -> " + ex.Message);

                // Also reached when no row matches and `Max` throws on the empty sequence, so the
                // first entry of a count gets sequence 1.
                return 1;
            }
        }

        /// <summary>
        /// Mirror of `GetEnviar` for rows with `FlagExcluido` set, whether or not they were sent;
        /// it returns null on error.
        /// </summary>
        public static List<MercadoriaInventario> GetExcluidos(int idEmpresa, int idInventario, int idContagem, int skip, int limit)
        {
            try
            {
                lock (Utils.SQLiteHelper.Conexao)
                {
                    return Utils.SQLiteHelper.Conexao.Table<MercadoriaInventario>().Select(i => i).Where(c => c.IdEmpresa == idEmpresa && c.IdInventario == idInventario && c.IdContagem == idContagem && c.FlagExcluido == true).Skip(skip).Take(limit).OrderBy(c => c.FlagEnviado).ThenByDescending(c => c.DataHora).ToList();
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Erro(ex, "MercadoriaInventario", "GetExcluidos(int idEmpresa, int idInventario, int idContagem, int skip, int limit) -> " + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Finds one unsent, non-deleted entry for a merchandise and variation within the count; it
        /// returns null both when none exists and when the query fails.
        /// </summary>
        public static MercadoriaInventario GetMercadoria(int idEmpresa, int idInventario, int idContagem, int idmercadoria, int idMercadoriaVariacao)
        {
            try
            {
                lock (Utils.SQLiteHelper.Conexao)
                {
                    return Utils.SQLiteHelper.Conexao.Table<MercadoriaInventario>().Select(i => i).Where(c => c.IdEmpresa == idEmpresa && c.IdInventario == idInventario && c.IdContagem == idContagem && c.IdMercadoria == idmercadoria && c.IdMercadoriaVariacao == idMercadoriaVariacao && c.FlagExcluido == false && c.FlagEnviado == false).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Erro(ex, "MercadoriaInventario", "Get(int idEmpresa, int idInventario, int idContagem, int idMercadoriaVariacao) -> " + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Totals `Qtd` over the non-deleted rows of a merchandise and variation, counting sent and
        /// unsent rows alike. For example, rows of 2 and 3.5 give 5.5.
        /// </summary>
        public static decimal GetCountMercadoria(int idEmpresa, int idInventario, int idContagem, int idmercadoria, int idMercadoriaVariacao)
        {
            try
            {
                lock (Utils.SQLiteHelper.Conexao)
                {
                    return Utils.SQLiteHelper.Conexao.Table<MercadoriaInventario>().Select(i => i).Where(c => c.IdEmpresa == idEmpresa && c.IdInventario == idInventario && c.IdContagem == idContagem && c.IdMercadoria == idmercadoria && c.IdMercadoriaVariacao == idMercadoriaVariacao && c.FlagExcluido == false).Sum(c => c.Qtd);
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.Erro(ex, "MercadoriaInventario", "GetCountMercadoria -> " + ex.Message);

                // A failure yields 0, the same as having no rows, so the caller cannot tell the
                // two apart.
                return 0;
            }
        }

        /// <summary>
        /// Sends a GET request to the server's `/v5/inventario/excluir` route, with company and
        /// user taken from `configSistema` and the other values put into the query string. It
        /// returns the response text, or an empty string if the call throws.
        /// </summary>
        public static async Task<string> ExcluirTotalServidor(ConfigSistemaModel configSistema, int idInventario, int idMercadoria, int idMercadoriaInventario, decimal quantidade)
        {
            try
            {
                return await new WS.ServiceWrapper(configSistema, "").Get(configSistema.Host, $"/v5/inventario/excluir?IdEmpresa={configSistema.IdEmpresa}&IdInventario={idInventario}&IdUsuario={configSistema.IdUsuario}&IdMercadoria={idMercadoria}&IdMercadoriaVariacao={idMercadoriaInventario}&Quantidade={quantidade}");
            }
            catch (Exception ex)
            {
                Utils.Logger.Erro(ex, "MercadoriaInventario", "ExcluirTotalServidor -> " + ex.Message);

                return string.Empty;
            }
        }
    }
}

/*
 * Maps audited goods entries of mercadoria_auditoria, keyed by company, item and variation ids.
 * Both readers run raw SQL that joins the printer configuration, hold the lock on the shared
 * SQLite connection, and log a failure before returning null. In what they return, ExibirImpressao
 * is computed by the query from config_impressora, not taken from the audit row. Excluir removes
 * either the entries that match a key pattern or every entry.
 */
using ElreTo.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTo.Models
{
    [Table("mercadoria_auditoria")]
    public class MercadoriaAuditoria
    {
        /// <summary>
        /// _Id is computed from three six-digit ids and the setter discards what is written, so
        /// company 1, item 250 and variation 3 give "000001000250000003".
        /// </summary>
        [PrimaryKeyAttribute]
        public string _Id
        {
            get => $"{IdEmpresa:000000}{IdMercadoria:000000}{IdMercadoriaVariacao:000000}";
            set
            {
            }
        }
        public int IdEmpresa { get; set; }
        public int IdMercadoria { get; set; }
        public int IdMercadoriaVariacao { get; set; }
        public string Descricao { get; set; }
        public int QtdEtiquetas { get; set; }
        public bool ExibirImpressao { get; set; }
        public DateTime DataHora { get; set; }

        #region MÃ©todos
        public static IEnumerable<MercadoriaAuditoria> Get()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // The LEFT JOIN ON 1 = 1 pairs each audit row with every config_impressora
                    // row; with no printer row, ci's columns are NULL, the CASE gives 0 and the
                    // entry is still returned. ExibirImpressao is 1 only when FlagImprimir is 'T'
                    // and Nome is neither NULL nor empty, and the trailing "= 1" turns the CASE
                    // into the 1 or 0 read into the bool field.
                    string query = $@"SELECT 
                                            ma._Id,
                                            ma.IdEmpresa, 
                                            ma.IdMercadoria, 
                                            ma.IdMercadoriaVariacao, 
                                            ma.Descricao, 
                                            ma.QtdEtiquetas,
                                            CASE WHEN ci.FlagImprimir = 'T' AND (ci.Nome IS NOT NULL AND ci.Nome <> '') THEN 1 ELSE 0 END = 1 AS ExibirImpressao,
                                            ma.DataHora
                                        FROM mercadoria_auditoria ma
                                        LEFT JOIN config_impressora ci ON 1 = 1
                                        ORDER BY ma.DataHora DESC";
                    return SQLiteHelper.Conexao.Query<MercadoriaAuditoria>(query);
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(MercadoriaAuditoria), $"Get() -> {ex.Message}");
                return null;
            }
        }

        public static MercadoriaAuditoria Get(int idMercadoria, int idMercadoriaVariacao)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // Both ids are ints written straight into the SQL text, so only digits and a
                    // sign can appear there. The filter does not include IdEmpresa, so it matches
                    // this item and variation in any company.
                    string query = $@"SELECT 
                                            ma._Id,
                                            ma.IdEmpresa, 
                                            ma.IdMercadoria, 
                                            ma.IdMercadoriaVariacao, 
                                            ma.Descricao, 
                                            ma.QtdEtiquetas,
                                            CASE WHEN ci.FlagImprimir = 'T' AND (ci.Nome IS NOT NULL AND ci.Nome <> '') THEN 1 ELSE 0 END = 1 AS ExibirImpressao,
                                            ma.DataHora
                                        FROM mercadoria_auditoria ma
                                        LEFT JOIN config_impressora ci ON 1 = 1
                                        WHERE ma.IdMercadoria = {idMercadoria} AND ma.IdMercadoriaVariacao = {idMercadoriaVariacao}
                                        ORDER BY ma.DataHora DESC";
                    // With the DESC ordering, FirstOrDefault picks the newest matching entry, and
                    // it gives null when none match.
                    return SQLiteHelper.Conexao.Query<MercadoriaAuditoria>(query).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(MercadoriaAuditoria), $"Get(int idMercadoria, int idMercadoriaVariacao) -> {ex.Message}");
                return null;
            }
        }
        public static bool Excluir(string id)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // id is bound as a parameter to LIKE, so a full _Id deletes that single entry,
                    // while a pattern such as "000001%" deletes every entry of company 1.
                    SQLiteHelper.Conexao.Query<MercadoriaAuditoria>("DELETE FROM mercadoria_auditoria WHERE _id like ?", id);

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(MercadoriaAuditoria), $"Excluir(int id) -> {ex.Message}");
                return false;
            }
        }
        public static bool Excluir()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // Every audit entry is removed, and true means only that no exception was
                    // thrown.
                    SQLiteHelper.Conexao.Query<MercadoriaAuditoria>("DELETE FROM mercadoria_auditoria");

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(MercadoriaAuditoria), $"Excluir() -> {ex.Message}");
                return false;
            }
        }

        #endregion
    }
}

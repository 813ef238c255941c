/*
 * Maps inventory counts of the inventario table. Get lists those of one company, optionally
 * leaving out those with status "E", and Excluir clears the table; both hold the lock on the
 * shared SQLite connection. Get filters in SQL, loads the rows into a list and then sorts them by
 * Id in memory. On failure it logs the error and returns null instead of an empty sequence.
 */
using ElreTo.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTo.Models
{
    [Table("inventario")]
    public class InventarioModel
    {
        /// <summary>
        /// Id has no autoincrement, so each row keeps the id it is given on insert.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public int IdEmpresa { get; set; }

        public string Descricao { get; set; }

        public int IdLocalEstoque { get; set; }

        public string DescricaoLocalEstoque { get; set; }

        public string StatusInventario { get; set; }

        public int ContagemAtual { get; set; }

        public string StatusContagem { get; set; }

        public DateTime DataHora { get; set; }

        public int IdDocumento { get; set; }

        public static IEnumerable<InventarioModel> Get(int idEmpresa, bool encerrados)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // With encerrados true, every status of the company is returned; with false,
                    // rows whose StatusInventario is "E" are left out. In both branches ToList
                    // runs the query while the lock is held, and the OrderBy after it is deferred,
                    // sorting the already loaded list when it is enumerated.
                    if (encerrados)
                        return SQLiteHelper.Conexao.Table<InventarioModel>().Select(i => i)
                                .Where(c => c.IdEmpresa == idEmpresa).ToList().OrderBy(c => c.Id);

                    else
                        return SQLiteHelper.Conexao.Table<InventarioModel>().Select(i => i)
                                .Where(c => c.IdEmpresa == idEmpresa && c.StatusInventario != "E").ToList().OrderBy(c => c.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, "Inventario", $"Get -> {ex.Message}");
                return null;
            }
        }

        public static bool Excluir()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // Every inventory row is removed, and true means only that no exception was
                    // thrown.
                    SQLiteHelper.Conexao.Query<InventarioModel>("DELETE FROM inventario");

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, "Inventario", $"Excluir -> {ex.Message}");
                return false;
            }
        }
    }
}

/*
 * Maps the printer configuration kept in the config_impressora table. Its static helpers read the
 * first row or clear the table, each holding the lock on the shared SQLite connection. Get never
 * returns null: an empty table or a failed read gives a new instance with every line count at -1.
 */
using ElreTo.Utils;
using SQLite;
using System;
using System.Linq;

namespace ElreTo.Models
{
    [Table("config_impressora")]
    public class ConfigImpressoraModel
    {
        [PrimaryKeyAttribute]
        [AutoIncrement]
        public int Id { get; set; }
        public string FlagImprimir { get; set; }
        /// <summary>
        /// -1 is the default for this line count and the three below, and Get hands these defaults
        /// back when no row is stored.
        /// </summary>
        public int LinhasNormal { get; set; } = -1;
        public int LinhasExpandido { get; set; } = -1;
        public int LinhasAvancoCabecalho { get; set; } = -1;
        public int LinhasAvancoRodape { get; set; } = -1;
        public string Nome { get; set; }

        internal static ConfigImpressoraModel Get()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // Only the first row is read and any further rows are ignored; a null from
                    // Table or FirstOrDefault falls back to a fresh instance.
                    return SQLiteHelper.Conexao.Table<ConfigImpressoraModel>()?.FirstOrDefault() ?? new ConfigImpressoraModel();
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(ConfigImpressoraModel), $"Get -> {ex.Message}");
                return new ConfigImpressoraModel();
            }
        }

        public static bool Excluir()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // Returns true once the delete runs without throwing; a failure is logged and
                    // gives false.
                    SQLiteHelper.Conexao.Query<ConfigImpressoraModel>("DELETE FROM config_impressora");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, "config_impressora", $"Excluir -> {ex.Message}");
                return false;
            }
        }
    }
}

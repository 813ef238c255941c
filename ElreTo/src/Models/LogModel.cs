/*
 * Maps entries of the log table and reads them for display. One reader returns all entries in
 * ascending time; the others filter by a day range, an optional type and, in the search variant, a
 * text, and return them in descending time. Each reader holds the lock on the shared SQLite
 * connection only while ToList loads the rows. The date, text and ordering steps then run lazily
 * in memory on that list.
 */
using ElreTo.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTo.Models
{
    [Table("log")]
    public class LogModel
    {
        [PrimaryKeyAttribute]
        [AutoIncrement]
        public int Id { get; set; }
        public DateTime DataHora { get; set; }
        public string Tipo { get; set; }
        public string Objeto { get; set; }
        public string Texto { get; set; }

        #region MÃ©todos

        internal static IEnumerable<LogModel> GetLogLista()
        {
            lock (SQLiteHelper.Conexao)
            {
                // The whole table is loaded into memory and then sorted oldest first.
                return SQLiteHelper.Conexao.Table<LogModel>().Select(i => i)
                    .ToList().OrderBy(c => c.DataHora);
            }
        }

        internal static IEnumerable<LogModel> GetLogLista(DateTime dtInicio, DateTime dtFim, string tipo = "")
        {

            if (tipo == "Erros")
                tipo = "ERROR";
            if (tipo == "Todos")
                tipo = "";

            lock (SQLiteHelper.Conexao)
            {
                if (!string.IsNullOrEmpty(tipo))
                {
                    // Only the type test runs in SQL. The date range compares calendar dates only,
                    // so when dtInicio and dtFim fall on the same day, every entry of that day is
                    // kept whatever its time.
                    return SQLiteHelper.Conexao.Table<LogModel>().Where(c => c.Tipo == tipo).Select(i => i)
                                .ToList().Where(c => c.Tipo == tipo && (c.DataHora.Date >= dtInicio.Date && c.DataHora.Date <= dtFim.Date))
                                .OrderByDescending(c => c.DataHora);
                }
                return SQLiteHelper.Conexao.Table<LogModel>().Select(i => i)
                                .ToList().Where(c => (c.DataHora.Date >= dtInicio.Date && c.DataHora.Date <= dtFim.Date))
                                .OrderByDescending(c => c.DataHora);
            }
        }

        /// <summary>
        /// Filters like GetLogLista and adds a case-insensitive substring match on Texto, so the
        /// search "erro" matches "Erro ao salvar". This match runs only when the result is
        /// enumerated, after the lock has been released.
        /// </summary>
        internal static IEnumerable<LogModel> GetLogListaPesquisa(DateTime dtInicio, DateTime dtFim, string pesquisa, string tipo = "")
        {

            if (tipo == "Erros")
                tipo = "ERROR";
            if (tipo == "Todos")
                tipo = "";

            lock (SQLiteHelper.Conexao)
            {
                if (!string.IsNullOrEmpty(tipo))
                {
                    return SQLiteHelper.Conexao.Table<LogModel>().Where(c => c.Tipo == tipo).Select(i => i)
                                .ToList().Where(c => (c.DataHora.Date >= dtInicio.Date && c.DataHora.Date <= dtFim.Date))
                                .OrderByDescending(c => c.DataHora).Where(c => c.Texto.IndexOf(pesquisa, StringComparison.OrdinalIgnoreCase) >= 0);
                }
                return SQLiteHelper.Conexao.Table<LogModel>().Select(i => i)
                                .ToList().Where(c => (c.DataHora.Date >= dtInicio.Date && c.DataHora.Date <= dtFim.Date))
                                .OrderByDescending(c => c.DataHora).Where(c => c.Texto.IndexOf(pesquisa, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        #endregion
    }
}

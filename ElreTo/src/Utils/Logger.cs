/*
 * Every message becomes a row in the log table holding the current time, a level, an object name
 * and the text. Gravar catches any failure, so logging does not throw back to the caller.
 */
using ElreTo.Models;
using System;

namespace ElreTo.Utils
{
    /// <summary>
    /// Grava as linhas da tabela log que a LogPage lista. Uma falha ao gravar é ignorada.
    /// </summary>
    public static class Logger
    {
        public static void Info(object objeto, string texto) => Gravar("INFO", objeto, texto);

        public static void Warning(object objeto, string texto) => Gravar("WARNING", objeto, texto);

        /// <summary>
        /// The stack trace goes after a newline. With a null exception only the text and a trailing
        /// newline are stored.
        /// </summary>
        public static void Erro(Exception ex, object objeto, string texto) => Gravar("ERROR", objeto, texto + Environment.NewLine + ex?.StackTrace);

        public static void AberturaPagina(string pagina) => Gravar("INFO", pagina, "Abertura da página " + pagina);

        private static void Gravar(string tipo, object objeto, string texto)
        {
            try
            {
                // A string is stored as given; any other object stores its runtime type name, so
                // passing this from LoginPage gives "LoginPage". Null stays null.
                var log = new LogModel
                {
                    DataHora = DateTime.Now,
                    Tipo = tipo,
                    Objeto = objeto as string ?? objeto?.GetType().Name,
                    Texto = texto
                };
                // The insert locks the shared connection, as the model queries do.
                lock (SQLiteHelper.Conexao)
                {
                    SQLiteHelper.Conexao.Insert(log);
                }
            }
            catch
            {
            }
        }
    }
}

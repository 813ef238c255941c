/*
 * Maps rows of config_sistema, which hold connection details, user and company ids, "T"/"F" flags
 * and theme colours. Get reads one of these rows by id while holding the lock on the shared SQLite
 * connection. Unlike the printer configuration's Get, it returns null both when no row matches and
 * when the read throws, and it logs nothing, so callers must check for null.
 */
using ElreTo.Utils;
using SQLite;
using System;
using System.Linq;

namespace ElreTo.Models
{
    [Table("config_sistema")]
    public class ConfigSistemaModel
    {
        /// <summary>
        /// Id has no autoincrement, so the caller must set it; Get looks up id 1 unless told
        /// otherwise.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public int TipoIntegracao { get; set; } = (int)Definicao.TipoIntegracao.Cymeria;
        public string Host { get; set; } = string.Empty;
        public string HostDB { get; set; } = string.Empty;
        public string NomeDB { get; set; } = string.Empty;
        public string Usuario { get; set; } = string.Empty;
        public string Senha { get; set; } = string.Empty;
        public int IdUsuario { get; set; }
        public int IdEmpresa { get; set; }
        public string UltimoUsuario { get; set; } = string.Empty;
        public string CNPJ { get; set; } = string.Empty;
        public string FlagDigitoVerificador { get; set; } = string.Empty;
        /// <summary>
        /// Flags are stored as the strings "T" or "F", not as bools, and a new instance starts with
        /// the defaults written here.
        /// </summary>
        public string FlagModoRapido { get; set; } = "T";
        public string FlagPermitirEditarPreco { get; set; } = "F";
        public string FlagLicencaMeuErp { get; set; } = "F";
        public string FlagPermitirVisualizarEstoque { get; set; } = "T";
        public DateTime DataAtualizacaoCadastros { get; set; }
        public int IdTema { get; set; }
        /// <summary>
        /// Theme colours are hex strings, either six-digit like "#1a1a1a" or three-digit like
        /// "#FFF".
        /// </summary>
        public string PrimaryColor { get; set; } = "#1a1a1a";
        public string SecondaryColor { get; set; } = "#373737";
        public string TertiaryColor { get; set; } = "#4F008A";
        public string QuaternaryColor { get; set; } = "#1a1a1a";
        public string PrimaryTextColor { get; set; } = "#FFF";
        public string SecondaryTextColor { get; set; } = "#FFF";
        public string TertiaryTextColor { get; set; } = "#FFF";
        public string QuaternaryTextColor { get; set; } = "#8148AB";
        
        public static ConfigSistemaModel Get(int id = 1)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // FirstOrDefault yields null when no row has this id.
                    return SQLiteHelper.Conexao.Table<ConfigSistemaModel>().Where(c => c.Id == id).FirstOrDefault();
                }
            }
            catch
            {
                return null;
            }
        }
    }
}

/*
 * Maps the stored licence record of the licenca table and reads, replaces or updates it under the
 * lock on the shared SQLite connection. Gerar deletes every row before inserting the new one.
 * AtualizarTipo edits the first row, or builds one when the table is empty. Both stamp
 * DataUltimaVerificacao with the current time. GetSerial builds the device serial from the
 * cross-platform device id.
 */
using ElreTo.Utils;
using SQLite;
using System;
using System.Linq;

namespace ElreTo.Models
{
    [Table("licenca")]
    public class LicencaModel
    {
        [PrimaryKeyAttribute]
        [AutoIncrement]
        public int Id { get; set; }
        public int IdEmpresa { get; set; }
        public string Cnpj { get; set; }
        public string Chave { get; set; }
        public string NumeroSerie { get; set; }
        public string Observacao { get; set; }
        public DateTime DataUltimaVerificacao { get; set; }
        public int TipoLicenca { get; set; }

        #region MÃ©todos

        internal static string GetSerial()
        {
            // The device id is upper-cased and wrapped between the fixed prefix and suffix, so an
            // id "ab12" gives "NSTKAB12ID".
            return $"NSTK{Plugin.DeviceInfo.CrossDeviceInfo.Current.Id.ToUpper()}ID";
        }

        public static LicencaModel Get(int id = 1)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    return SQLiteHelper.Conexao.Table<LicencaModel>()?.Where(c => c.Id == id)?.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, "Licenca", $"Get -> {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// This overload has no try/catch, unlike the one by id, so a database error reaches the
        /// caller. When nothing matches it returns an empty LicencaModel, never null.
        /// </summary>
        public static LicencaModel Get(int? idEmpresa, string numeroSerie)
        {
            lock (SQLiteHelper.Conexao)
            {
                var lista = SQLiteHelper.Conexao.Table<LicencaModel>().Where(c => c.IdEmpresa == idEmpresa && c.NumeroSerie == numeroSerie).ToList();

                if (!lista.Any())
                {
                    return new LicencaModel();
                }
                else
                {
                    return lista.First();
                }
            }
        }

        public static bool Excluir()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    SQLiteHelper.Conexao.Query<LicencaModel>("DELETE FROM licenca");

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, "Licenca", $"Excluir -> {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Guarda a licença da empresa baixada na configuração, no lugar da anterior.
        /// </summary>
        public static void Gerar(string cnpj, string chave, string numeroSerie)
        {
            // Excluir logs and swallows its own errors, so the insert runs whether or not the
            // delete succeeded.
            Excluir();
            // IdEmpresa and TipoLicenca are left at 0 here; TipoLicenca only changes through
            // AtualizarTipo.
            SQLiteHelper.Insert(new LicencaModel { Cnpj = cnpj, Chave = chave, NumeroSerie = numeroSerie, DataUltimaVerificacao = DateTime.Now });
        }

        /// <summary>
        /// Atualiza o tipo da licença guardada, criando a linha quando não há nenhuma.
        /// </summary>
        public static void AtualizarTipo(int tipoLicenca)
        {
            LicencaModel licenca;
            lock (SQLiteHelper.Conexao)
            {
                // When the table is empty, a new record is built with this device's serial. The
                // lock covers only this read, so the changes and the write below run after it is
                // released.
                licenca = SQLiteHelper.Conexao.Table<LicencaModel>().FirstOrDefault() ?? new LicencaModel { NumeroSerie = GetSerial() };
            }
            licenca.TipoLicenca = tipoLicenca;
            licenca.DataUltimaVerificacao = DateTime.Now;
            SQLiteHelper.InsertOrReplace(licenca);
        }

        #endregion
    }
}

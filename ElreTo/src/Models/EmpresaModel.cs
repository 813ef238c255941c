/*
 * Maps company rows of the empresa table, keyed by a string built from the organisation and
 * company ids. Its static readers and full clear each hold the lock on the shared SQLite
 * connection. The readers return null instead of throwing, both when the read fails and, for the
 * two Get overloads, when no row matches, because First throws on an empty result and the catch
 * turns that into null.
 */
using ElreTo.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace ElreTo.Models
{
    [Table("empresa")]
    public class EmpresaModel
    {

        /// <summary>
        /// _Id is computed: the setter discards whatever SQLite writes back, and the getter pads
        /// each id to six digits, so IdOrganizacao 12 and IdEmpresa 345 give "000012000345". A null
        /// IdOrganizacao formats as an empty string, which leaves only the six company digits.
        /// </summary>
        [PrimaryKeyAttribute]
        public string _Id
        {
            get => $"{IdOrganizacao:000000}{IdEmpresa:000000}";
            set
            {
            }
        }

        public int? IdOrganizacao { get; set; }

        public int IdEmpresa { get; set; }

        public string CnpjCpf { get; set; }

        public string Fantasia { get; set; }

        public string RazaoSocial { get; set; }

        public string CodigoApi { get; set; }

        public static EmpresaModel Get()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    return SQLiteHelper.Conexao.Table<EmpresaModel>().First();
                }
            }
            catch
            {
                return null;
            }
        }

        public static EmpresaModel Get(int idEmpresa)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // First throws when no company has this id, and the catch turns that into
                    // null.
                    return SQLiteHelper.Conexao.Table<EmpresaModel>().First(c => c.IdEmpresa == idEmpresa);
                }
            }
            catch
            {
                return null;
            }
        }

        public static List<EmpresaModel> GetLista()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // Because both parts of _Id have a fixed width of six digits, sorting by _Id
                    // orders the list by organisation and then by company.
                    return SQLiteHelper.Conexao.Table<EmpresaModel>().Select(i => i).OrderBy(c => c._Id).ToList();
                }
            }
            catch
            {
                return null;
            }
        }

        public static bool Excluir()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    // DELETE returns no rows, so the type argument of Query only shapes an empty
                    // result; every company row is removed.
                    SQLiteHelper.Conexao.Query<InventarioModel>("DELETE FROM empresa");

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

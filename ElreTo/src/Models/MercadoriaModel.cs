using ElreTo.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace ElreTo.Models
{
    /// <summary>
    /// Catálogo de mercadorias da empresa, recarregado a cada atualização de cadastros.
    /// </summary>
    [Table("mercadoria")]
    public class MercadoriaModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A chave junta empresa, mercadoria e variação com seis dígitos cada, como na MercadoriaAuditoria.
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
        public string CodigoBarras { get; set; }
        public string Embalagem { get; set; }
        public decimal ValPreco { get; set; }
        public decimal Estoque { get; set; }

        /// <summary>
        /// Cores do item na lista de pesquisa; a selecionada usa as cores secundárias.
        /// </summary>
        private Color _corFundo;
        [Ignore]
        public Color CorFundo
        {
            get => _corFundo;
            set { _corFundo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CorFundo))); }
        }

        private Color _corTexto;
        [Ignore]
        public Color CorTexto
        {
            get => _corTexto;
            set { _corTexto = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CorTexto))); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Métodos

        /// <summary>
        /// Catálogo da empresa ordenado pela descrição. Devolve uma lista vazia quando a consulta falha.
        /// </summary>
        public static List<MercadoriaModel> Get(int idEmpresa)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    return SQLiteHelper.Conexao.Table<MercadoriaModel>().Where(c => c.IdEmpresa == idEmpresa).OrderBy(c => c.Descricao).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(MercadoriaModel), $"Get(int idEmpresa) -> {ex.Message}");
                return new List<MercadoriaModel>();
            }
        }

        public static MercadoriaModel Get(int idEmpresa, int idMercadoria, int idMercadoriaVariacao)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    return SQLiteHelper.Conexao.Table<MercadoriaModel>().Where(c => c.IdEmpresa == idEmpresa && c.IdMercadoria == idMercadoria && c.IdMercadoriaVariacao == idMercadoriaVariacao).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(MercadoriaModel), $"Get(int idEmpresa, int idMercadoria, int idMercadoriaVariacao) -> {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Mercadorias cujo código de barras é o lido. Com FlagDigitoVerificador "T" o leitor não envia o dígito
        /// verificador, então o código cadastrado sem o último dígito também confere. Devolve null quando a consulta falha.
        /// </summary>
        public static IEnumerable<MercadoriaModel> GetByCodigoBarras(int idEmpresa, string flagDigitoVerificador, string codigoBarras)
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    return SQLiteHelper.Conexao.Query<MercadoriaModel>(
                        "SELECT * FROM mercadoria WHERE IdEmpresa = ? AND (CodigoBarras = ? OR (? = 'T' AND length(CodigoBarras) > 1 AND substr(CodigoBarras, 1, length(CodigoBarras) - 1) = ?))",
                        idEmpresa, codigoBarras, flagDigitoVerificador, codigoBarras);
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(MercadoriaModel), $"GetByCodigoBarras -> {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Apaga o catálogo de todas as empresas.
        /// </summary>
        public static bool Excluir()
        {
            try
            {
                lock (SQLiteHelper.Conexao)
                {
                    SQLiteHelper.Conexao.Execute("DELETE FROM mercadoria");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(MercadoriaModel), $"Excluir -> {ex.Message}");
                return false;
            }
        }

        #endregion
    }
}

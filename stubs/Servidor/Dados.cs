// Stand-in for the company's server: the data it holds (from the seed file) and what the app posts to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Servidor
{
    public class Empresa
    {
        public int IdEmpresa { get; set; }
        public int IdOrganizacao { get; set; }
        public string Cnpj { get; set; }
        public string Fantasia { get; set; }
        public string RazaoSocial { get; set; }
        public string Email { get; set; }
        public string CodigoApi { get; set; }
        public int TipoLicenca { get; set; }
    }

    public class Usuario
    {
        public int IdUsuario { get; set; }
        public int IdEmpresa { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Senha { get; set; }
    }

    public class Inventario
    {
        public int IdInventario { get; set; }
        public int IdEmpresa { get; set; }
        public string Descricao { get; set; }
        public int IdLocalEstoque { get; set; }
        public string DescricaoLocalEstoque { get; set; }
        /// <summary>
        /// "A" aberto, "E" encerrado.
        /// </summary>
        public string StatusInventario { get; set; }
        public int ContagemAtual { get; set; }
        public string StatusContagem { get; set; }
        public DateTime? DataHora { get; set; }
        public int IdDocumento { get; set; }
    }

    public class Mercadoria
    {
        public int IdEmpresa { get; set; }
        public int IdMercadoria { get; set; }
        public int IdMercadoriaVariacao { get; set; }
        public string Descricao { get; set; }
        public string CodigoBarras { get; set; }
        public string Embalagem { get; set; }
        public decimal ValPreco { get; set; }
        public decimal QtdSaldo { get; set; }
    }

    /// <summary>
    /// Uma linha contada que o app enviou.
    /// </summary>
    public class Contagem
    {
        public int IdEmpresa { get; set; }
        public int IdInventario { get; set; }
        public int IdContagem { get; set; }
        public int IdSequencia { get; set; }
        public int IdMercadoria { get; set; }
        public int IdMercadoriaVariacao { get; set; }
        public int IdUsuario { get; set; }
        public decimal Qtd { get; set; }
        public DateTime DataHora { get; set; }
    }

    public class Exclusao
    {
        public int IdEmpresa { get; set; }
        public int IdInventario { get; set; }
        public int IdUsuario { get; set; }
        public int IdMercadoria { get; set; }
        public int IdMercadoriaVariacao { get; set; }
        public decimal Quantidade { get; set; }
    }

    public class Etiqueta
    {
        public int IdEmpresa { get; set; }
        public int IdUsuario { get; set; }
        public int IdMercadoria { get; set; }
        public int IdMercadoriaVariacao { get; set; }
        public int QtdEtiquetas { get; set; }
        public decimal? Preco { get; set; }
    }

    public class Licenca
    {
        public int IdEmpresa { get; set; }
        public string QRCode { get; set; }
    }

    public class Dados
    {
        public List<Empresa> Empresas { get; set; } = new();
        public List<Usuario> Usuarios { get; set; } = new();
        public List<Inventario> Inventarios { get; set; } = new();
        public List<Mercadoria> Mercadorias { get; set; } = new();
        public List<Contagem> Contagens { get; set; } = new();
        public List<Exclusao> Exclusoes { get; set; } = new();
        public List<Etiqueta> Etiquetas { get; set; } = new();
        public List<Licenca> Licencas { get; set; } = new();

        /// <summary>
        /// Lê o arquivo de sementes; sem caminho, o seed.json ao lado do assembly.
        /// </summary>
        public static Dados Carregar(string arquivo = null)
        {
            arquivo ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
            return JsonSerializer.Deserialize<Dados>(File.ReadAllText(arquivo), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
    }
}

using System;

namespace ElreTo.Utils
{
    public static class Definicao
    {
        #region Códigos de retorno

        public const int SUCESSO = 0;
        public const int FALHA = 1;
        public const int NAO_ENCONTRADO = 2;
        public const int FALHA_REQUISAO = 3;
        public const int FALHA_VERIFICACAO = 4;

        #endregion

        #region API

        /// <summary>
        /// Endereço da API do ERP (integração tipo 2). O comando de início e os testes o apontam para esta máquina.
        /// </summary>
        public static string UrlMeuErp { get; set; } = "http://localhost:5080";

        /// <summary>
        /// Consulta da empresa pelo código da API, ou pelo CNPJ/CPF e e-mail do administrador.
        /// </summary>
        public const string API_EMPRESA = "/empresa/v1/integracao";
        public const string CODIGO_INTEGRACAO_API = "CodigoIntegracaoApi";
        public const string CNPJ_CPF = "CnpjCpf";
        public const string EMAIL_API = "Email";

        #endregion

        public enum TipoIntegracao
        {
            Cymeria = 1,
            MeuERP = 2
        }

        /// <summary>
        /// Executa a função e devolve SUCESSO; uma exceção é registrada no log e devolve o código de falha informado.
        /// </summary>
        public static int ExecutarFuncao(Action funcao, int codigoFalha = FALHA, string mensagem = "")
        {
            try
            {
                funcao();
                return SUCESSO;
            }
            catch (Exception ex)
            {
                Logger.Erro(ex, nameof(Definicao), $"{mensagem} -> {ex.Message}");
                return codigoFalha;
            }
        }
    }
}

// Stand-in for DocsBr: CPF and CNPJ with the public Brazilian check-digit rules, and IE for the states
// whose rule is the plain 9-digit modulo 11.
using System;
using System.Linq;

namespace DocsBr
{
    public class CPF
    {
        private readonly string numero;

        public CPF(string cpf) => numero = Digitos.De(cpf);

        /// <summary>
        /// 11 dígitos, não todos iguais, os dois últimos pelo módulo 11 (pesos 10..2 e 11..2).
        /// </summary>
        public bool IsValid() => numero.Length == 11 && numero.Distinct().Count() > 1
            && Digitos.Modulo11(numero.Substring(0, 9), 10) == numero[9] - '0'
            && Digitos.Modulo11(numero.Substring(0, 10), 11) == numero[10] - '0';
    }

    public class CNPJ
    {
        private readonly string numero;

        public CNPJ(string cnpj) => numero = Digitos.De(cnpj);

        /// <summary>
        /// 14 dígitos, não todos iguais, os dois últimos pelo módulo 11 (pesos 2..9 da direita).
        /// </summary>
        public bool IsValid() => numero.Length == 14 && numero.Distinct().Count() > 1
            && Digitos.Modulo11(numero.Substring(0, 12), 9) == numero[12] - '0'
            && Digitos.Modulo11(numero.Substring(0, 13), 9) == numero[13] - '0';
    }

    public class IE
    {
        private static readonly string[] UfsModulo11 = { "CE", "ES", "PB", "PI", "SC", "SE" };

        private readonly string numero;
        private readonly string uf;

        public IE(string ie, string uf)
        {
            numero = Digitos.De(ie);
            this.uf = (uf ?? "").ToUpper();
        }

        /// <summary>
        /// 9 dígitos, o último pelo módulo 11 (pesos 9..2). As outras UFs têm regras próprias que
        /// esta substituição não traz.
        /// </summary>
        public bool IsValid()
        {
            if (!UfsModulo11.Contains(uf))
                throw new NotSupportedException($"Regra da inscrição estadual de {uf} não disponível.");
            return numero.Length == 9 && Digitos.Modulo11(numero.Substring(0, 8), 9) == numero[8] - '0';
        }
    }

    internal static class Digitos
    {
        internal static string De(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());

        /// <summary>
        /// Dígito verificador: pesos de 2 a pesoMaximo, da direita para a esquerda, recomeçando em 2
        /// depois do máximo; resto menor que 2 dá 0, senão 11 - resto.
        /// </summary>
        internal static int Modulo11(string digitos, int pesoMaximo)
        {
            int soma = 0, peso = 2;
            for (int i = digitos.Length - 1; i >= 0; i--)
            {
                soma += (digitos[i] - '0') * peso;
                peso = peso == pesoMaximo ? 2 : peso + 1;
            }
            var resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }
    }
}

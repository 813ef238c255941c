/*
 * Validates Brazilian IE, CPF and CNPJ numbers with the DocsBr document types. Each method first
 * rejects input that fails IsNumber, returning false without building the document object, so
 * formatted strings with punctuation are refused.
 */
using DocsBr;
using ElreTo.Utils.Extensions;

namespace ElreTo.Utils
{
    public class PessoaUtil
    {
        public static bool ValidarIE(string ie, string uf)
        {
            if (!ie.IsNumber())
            {
                return false;
            }
            var docItemIE = new IE(ie, uf);
            return docItemIE.IsValid();
        }

        public static bool ValidarCPF(string cpf)
        {
            if (!cpf.IsNumber())
            {
                return false;
            }
            var docItemCPF = new CPF(cpf);
            return docItemCPF.IsValid();
        }

        public static bool ValidarCNPJ(string cnpj)
        {
            if (!cnpj.IsNumber())
            {
                return false;
            }
            var docItemCNPJ = new CNPJ(cnpj);
            return docItemCNPJ.IsValid();
        }
    }
}

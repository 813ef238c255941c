using System.Text.RegularExpressions;

namespace ElreTo.Utils
{
    public static class EmailUtil
    {
        /// <summary>
        /// Um endereço válido tem usuário, "@" e domínio com ao menos um ponto, sem espaços.
        /// </summary>
        public static bool Valido(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}

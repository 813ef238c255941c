namespace ElreTo.Utils
{
    /// <summary>
    /// Conta do administrador da empresa: o e-mail informado na configuração da integração.
    /// </summary>
    public static class Account
    {
        public static string Email { get; set; }

        public static string GetEmail()
        {
            return Email;
        }
    }
}

namespace ElreTo
{
    /// <summary>
    /// Tela exibida na HomePage.
    /// </summary>
    public enum Tela
    {
        Home,
        Inventario,
        Auditoria,
        Pesquisa,
        Ajustes
    }
}

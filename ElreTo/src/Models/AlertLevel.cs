namespace ElreTo
{
    /// <summary>
    /// Tipo do alerta da DisplayAlertPage, que escolhe o ícone e a cor.
    /// </summary>
    public enum AlertLevel
    {
        None,
        Ok,
        Info,
        Question,
        Warning,
        Error
    }
}

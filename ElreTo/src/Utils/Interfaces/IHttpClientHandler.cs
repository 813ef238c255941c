namespace ElreTo.Utils.Interfaces
{
    /// <summary>
    /// Implementado pela plataforma: o handler HTTP que o ServiceWrapper usa.
    /// </summary>
    public interface IHttpClientHandler
    {
        System.Net.Http.HttpClientHandler GetInsecureHandler();
    }
}

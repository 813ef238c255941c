namespace ElreTo.Utils.Interfaces
{
    /// <summary>
    /// Implementado pela plataforma: caminhos do banco e arquivos que o app salva ou compartilha.
    /// </summary>
    public interface IFileHelper
    {
        string GetLocalFilePath();

        string SalvarBanco();

        void ImportarBanco(string path);

        string ShareLog(string log);
    }
}

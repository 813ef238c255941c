namespace ElreTo.Utils.Interfaces
{
    /// <summary>
    /// Implementado pela plataforma: a conexão Bluetooth com a impressora ESC/POS.
    /// </summary>
    public interface IPrinterEscPos
    {
        bool Conectar(string impressora);

        bool Desconectar();

        bool Conectado();

        bool Imprimir(byte[] data);
    }
}

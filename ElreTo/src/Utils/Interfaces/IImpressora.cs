/*
 * Printer contract for the platform: connect, print text or Code 128, advance lines, disconnect;
 * each returns a bool.
 */
namespace ElreTo.Utils.Interfaces
{
    public interface IImpressora
    {
        bool Conectar();

        bool Desconectar();

        bool ImprimirTextoNormal(string data);

        bool ImprimirTextoGrande(string data);

        bool ImprimirCode128(string data);

        bool AvancarLinha();
    }
}

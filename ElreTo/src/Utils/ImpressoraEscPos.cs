/*
 * Drives an ESC/POS receipt printer by turning each request (text styles, alignment, barcodes, QR
 * code, paper cut, cash drawer) into raw command bytes and handing them to the IPrinterEscPos
 * service resolved through DependencyService. The constructor registers that service and stores
 * the printer name. Conectar must succeed before printing, and it resets the printer right after
 * connecting. Style and alignment commands change printer state that lasts into later calls, so
 * each text method first sends its own mode bytes.
 */
using ElreTo.Utils.Interfaces;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using ElreTo.Utils.Extensions;

namespace ElreTo.Utils
{
    public class ImpressoraEscPos : IImpressora
    {
        private string Nome { get; set; }

        /// <summary>
        /// Stores the name used by Conectar and registers IPrinterEscPos so the
        /// DependencyService.Get calls in the other methods can resolve it.
        /// </summary>
        public ImpressoraEscPos(string nome)
        {
            Nome = nome;
            DependencyService.Register<IPrinterEscPos>();
        }

        /// <summary>
        /// Casts each int to byte, keeping only its low 8 bits, so command tables can be written as
        /// int arrays.
        /// </summary>
        static byte[] IntToByte(int[] data)
        {
            return data.Select(x => (byte)x).ToArray();
        }

        public bool Conectar()
        {
            // If the connection fails, nothing is sent and false is returned. On success, ESC @
            // (1B 40) is sent to reset the printer to its default modes before any printing.
            if (DependencyService.Get<IPrinterEscPos>().Conectar(Nome))
            {
                DependencyService.Get<IPrinterEscPos>().Imprimir(IntToByte(new int[] { 0x1b, 0x40 }));
                return true;
            }

            return false;
        }

        public bool Desconectar()
        {
            return DependencyService.Get<IPrinterEscPos>().Desconectar();
        }

        public bool Conectado()
        {
            return DependencyService.Get<IPrinterEscPos>().Conectado();
        }

        public bool ImprimirTextoNormal(string data)
        {
            // ESC ! with 0x01 selects the small font B, and that mode stays active for later text
            // until another ESC ! is sent.
            DependencyService.Get<IPrinterEscPos>().Imprimir(IntToByte(new int[] { 0x1b, 0x21, 0x01 }));
            // Only the result of the text write is returned; the text goes through RemoveAccents
            // before UTF-8 encoding and is followed by a 0x0A line feed.
            return DependencyService.Get<IPrinterEscPos>().Imprimir(Encoding.UTF8.GetBytes(data.RemoveAccents()).Add(new byte[] { 0x0A }));
        }

        public bool ImprimirTextoGrande(string data)
        {
            // Returns true once all writes run, whatever each Imprimir returns; it returns false
            // only if one of them throws.
            try
            {
                // GS ! 0x10 and ESC ! 0x30 enlarge the characters, ESC E 1 turns on bold and GS B
                // 1 turns on reverse printing.
                DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[]{ 0x1d, 0x21, 0x10 });
                DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0X1B, 0x21, 0x30 });
                DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0X1B, 0x45, 0x01 });
                DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1D, 0x42, 0x01 });
                DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1d, 0x7c, 0x06 });
                DependencyService.Get<IPrinterEscPos>().Imprimir(Encoding.UTF8.GetBytes(data.RemoveAccents()));
                DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x0A });
                // This one write carries several commands: ESC E 0 ends bold and GS ! 0 restores
                // normal character size, so later text is not enlarged.
                DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0X1B, 0x56, 0x00, 0X1B, 0x45, 0x00, 0x1D, 0x21, 0 });
                // Turns off the reverse mode (1D 42 01) set above, so it does not reach the text
                // printed next.
                DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1D, 0x42, 0x00 });
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ImprimirTextoMedio(string data)
        {
            // ESC ! 0x00 returns to the default font A with no enlargement, undoing the font B
            // that ImprimirTextoNormal selects.
            DependencyService.Get<IPrinterEscPos>().Imprimir(IntToByte(new int[] { 0x1b, 0x21, 0x00 }));
            return DependencyService.Get<IPrinterEscPos>().Imprimir(Encoding.UTF8.GetBytes(data.RemoveAccents()).Add(new byte[] { 0x0A }));
        }

        /// <summary>
        /// The values match the m byte of GS k (1D 6B m n): ImprimirEAN13 sends 0x43, ImprimirEAN8
        /// 0x44 and ImprimirCode128 0x49 as literal bytes.
        /// </summary>
        private enum BarCodeType
        {
            UPC_A = 0x41,
            UPC_E = 0x42,
            EAN13 = 0x43,
            EAN8 = 0x44,
            CODE39 = 0x45,
            ITF = 0x46,
            CODABAR = 0x47,
            CODE93 = 0x48,
            CODE128 = 0x49
        }

        public bool ImprimirEAN13(string data)
        {
            // GS h 0x34 sets the barcode height to 52 dots. The length byte is the character
            // count, e.g. 13 for a full EAN-13, and the cast keeps only its low byte.
            var prefix = new byte[] { 0x1d, 0x68, 0x34 };
            var barcodeData = new byte[] { 0x1d, 0x6b, 0x43, (byte)(data.Length) };

            return DependencyService.Get<IPrinterEscPos>().Imprimir(prefix.Add(barcodeData, Encoding.UTF8.GetBytes(data)));
        }

        public bool ImprimirEAN8(string data)
        {
            var prefix = new byte[] { 0x1d, 0x68, 0x34 };
            var barcodeData = new byte[] { 0x1d, 0x6b, 0x44, (byte)(data.Length) };

            return DependencyService.Get<IPrinterEscPos>().Imprimir(prefix.Add(barcodeData, Encoding.UTF8.GetBytes(data)));
        }

        /// <summary>
        /// ESC a n takes 0 for left, 1 for center and 2 for right, and the setting lasts until it
        /// is changed again.
        /// </summary>
        public bool AlinharCentro()
        {
            return DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1b, 0x61, 0x01 });
        }

        public bool AlinharDireita()
        {
            return DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1b, 0x61, 0x02 });
        }

        public bool AlinharEsquerda()
        {
            return DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1b, 0x61, 0x00 });
        }

        private enum Justification
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

        /// <summary>
        ///Change this byte depend on your printer 
        /// </summary>
        private enum QRCodeModel
        {
            /// <summary>
            /// Model2's 0x32 is the model byte sent in modelCmd of ImprimirQrCode.
            /// </summary>
            Model1 = 0x31,
            Model2 = 0x32
        };

        /// <summary>
        /// Change this byte depend on your printer 
        /// </summary>
        private enum QRCodeCorrection
        {
            /// <summary>
            /// Percent7's 0x30 is the level byte sent in errorCmd of ImprimirQrCode.
            /// </summary>
            Percent7 = 0x30,
            Percent15 = 0x31,
            Percent25 = 0x32,
            Percent30 = 0x33
        };

        public bool ImprimirQrCode(string data, int tamanho)
        {
            // Pads the data with spaces to exactly 255 characters. Data longer than 255 makes the
            // count negative, and the string constructor throws.
            var barCode = data + new string(' ', 255 - data.Length);

            // Centers the QR code with ESC a 1; the alignment is not reset afterwards.
            DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1b, 0x61, 0x01 });
            byte[] modelCmd = { 0x1d, 0x28, 0x6b, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 }; // <Function 165>            
            // tamanho is sent as the module size, cast to byte, so only its low 8 bits reach the
            // printer.
            byte[] sizeCmd = { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x43, (byte)tamanho }; // <Function 163>
            byte[] errorCmd = { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x45, 0x30 }; // <Function 169>
            // The data is counted in the UTF-8 bytes sent below, so for accented data the length
            // grows by one for each two-byte character.
            // The length counts the data plus 3. Worked example: 255 + 3 = 258, so modulo = 258 %
            // 256 = 2 and fator = 258 / 256 = 1. The low byte goes first.
            var lenBarcode = Encoding.UTF8.GetByteCount(barCode) + 3;
            var modulo = lenBarcode % 256;
            var fator = lenBarcode / 256;
            byte[] lengthBarCode = { 0x1d, 0x28, 0x6b, (byte)modulo, (byte)fator, 0x31, 0x50, 0x30 }; // <Function 180>
            byte[] printCmd = { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x51, 0x30 }; // <Function 181>

            // Everything goes in one write, in this order: model, size, error level, store data,
            // print.
            var ok = DependencyService.Get<IPrinterEscPos>().Imprimir(modelCmd.Add(sizeCmd, errorCmd, lengthBarCode, Encoding.UTF8.GetBytes(barCode), printCmd));

            // Feeds past the symbol. This also leaves font B selected, and its result does not
            // affect the returned value.
            ImprimirTextoNormal("\n\r");

            return ok;
        }

        public bool ImprimirCode128(string data)
        {
            // GS w 4 sets module width, GS h 0x50 sets the height to 80 dots, GS f 1 and GS H 0
            // set the human-readable text, then GS k 0x49 starts Code128. The length adds 2 for
            // the {B bytes (7B 42), which select code set B; e.g. "12345" gives 7.
            var prefix = new byte[] { 0x1d, 0x77, 0x04, 0x1d, 0x68, 0x50, 0x1d, 0x66, 0x01, 0x1d, 0x48, 0x00, 0x1d, 0x6b, 0x49 }.Add(new byte[] { (byte)(data.Length + 2) }).Add(new byte[] { 0x7B, 0x42 });
            var barCodeData = data;

            var barCode = prefix.AddBytes(barCodeData);

            return DependencyService.Get<IPrinterEscPos>().Imprimir(barCode);
        }

        public bool AvancarLinha()
        {
            // Sends one line feed, the same single byte as QuebrarLinha.
            return DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0X0A });
        }

        public bool CortarPapel()
        {
            return DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1b, 0x69 });
        }

        public bool AbrirGaveta()
        {
            //x = 0 -> Abre Gaveta 1
            //x = 1 -> Abre Gaveta 2
            //ESC p x m1 m2

            //todas chamadas de ESC/POS de abrir gaveta são assim:
            //1B 70  mm  m1 m2
            //não importa o comando, sempre será 1B 70, mude apenas estes 3

            return DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0x1b, 0x70, 0x00, 0x3c, 0x78 });
        }

        public bool QuebrarLinha()
        {
            return DependencyService.Get<IPrinterEscPos>().Imprimir(new byte[] { 0X0A });
        }
    }
}

/*
 * Holds one Bluetooth RFCOMM socket to a paired printer chosen by name and writes raw bytes to it.
 * Conectar must succeed first, because Imprimir and ImprimirImagem return false when there is no
 * open connection. The connect, disconnect and print methods turn exceptions into a false result.
 */
using Android.Bluetooth;
using ElreTo.Utils.Interfaces;
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ElreTo.Droid.Util.Interfaces.PrinterEscPos))]
namespace ElreTo.Droid.Util.Interfaces
{
	class PrinterEscPos : IPrinterEscPos
	{
		private BluetoothSocket BluetoothSocket { get; set; }
		public bool Conectado()
		{
			return BluetoothSocket != null && BluetoothSocket.IsConnected;
		}

		[Obsolete]
		public bool Conectar(string impressora)
		{
#pragma warning disable CS0618 // Type or member is obsolete
			using (var bluetoothAdapter = BluetoothAdapter.DefaultAdapter)
			{
				try
				{
					// A socket left open by an earlier connection is closed before it is replaced.
					Desconectar();
					// Uses the first bonded device whose name equals the given string exactly.
					var device = bluetoothAdapter.BondedDevices.Where(bd => bd?.Name == impressora).FirstOrDefault();
					BluetoothSocket = device?.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
					BluetoothSocket?.Connect();
					// A name that is not among the paired devices leaves no socket.
					return Conectado();
				}
				catch
				{
					Desconectar();
					return false;
				}
			}
		}

		public bool Desconectar()
		{
			try
			{
				BluetoothSocket?.Close();
				return true;

			}
			catch
			{
				return false;
			}
		}

		public bool Imprimir(byte[] data)
		{
			try
			{
				if (!Conectado())
				{
					return false;
				}

				// The whole array is written in one call. An error during the write, for example
				// after the link drops, returns false.
				BluetoothSocket?.OutputStream.Write(data, 0, data.Length);
				return true;
			}
			catch 
			{
				return false;
			}
		}

		public bool ImprimirImagem(string imagePath)
		{
			try
			{
				var bitmap = Android.Graphics.BitmapFactory.DecodeFile(imagePath);

				if (bitmap is null)
				{
					return false;
				}

				int targetWidth = 384;
				// The image is scaled to 384 pixels wide and keeps its aspect ratio, so a 1000x500
				// image becomes 384x192. The PNG-encoded bytes of the result are then passed to
				// Imprimir unchanged.
				int targetHeight = (int)((float)targetWidth / bitmap.Width * bitmap.Height);
				var resizedBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, targetWidth, targetHeight, true);

				using (var memoryStream = new MemoryStream())
				{
					resizedBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, memoryStream);
					byte[] data = memoryStream.ToArray();
					if (!this.Imprimir(data))
						return false;
				}

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}

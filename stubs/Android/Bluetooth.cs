// Stand-in for the Android host: Android.Bluetooth. The adapter lists as bonded devices the printers
// that the host names (Hospedeiro.Impressoras, from ELRETO_IMPRESSORAS="Nome1;Nome2"); each RFCOMM
// socket writes the bytes it receives to <storage folder>/impressoras/<name>.bin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.Bluetooth
{
	public class BluetoothAdapter : Java.Lang.Object
	{
		[Obsolete("deprecated")]
		public static BluetoothAdapter DefaultAdapter => new BluetoothAdapter();

		public ICollection<BluetoothDevice> BondedDevices => Hospedeiro.Impressoras.Select(n => new BluetoothDevice(n)).ToList();
	}

	public class BluetoothDevice : Java.Lang.Object
	{
		internal BluetoothDevice(string nome) => Name = nome;
		public string Name { get; }

		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
	}

	public class BluetoothSocket : Java.Lang.Object
	{
		readonly BluetoothDevice dispositivo;
		internal BluetoothSocket(BluetoothDevice dispositivo) => this.dispositivo = dispositivo;

		public Stream OutputStream { get; private set; }
		public bool IsConnected => OutputStream != null;

		public void Connect()
		{
			var pasta = Path.Combine(Hospedeiro.Pasta, "impressoras");
			Directory.CreateDirectory(pasta);
			OutputStream = new FileStream(Path.Combine(pasta, dispositivo.Name + ".bin"), FileMode.Append, FileAccess.Write, FileShare.Read) ;
		}

		public void Close()
		{
			OutputStream?.Dispose();
			OutputStream = null;
		}
	}
}

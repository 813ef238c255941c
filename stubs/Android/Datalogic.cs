// Stand-in for the Datalogic decode SDK (the device's hardware scanner): Com.Datalogic.Decode.
// A read is delivered by the host (BarcodeManager.Ler) to every listener added.
using System.Collections.Generic;

namespace Com.Datalogic.Decode
{
	public interface IDecodeResult
	{
		string Text { get; }
	}

	public interface IReadListener
	{
		void OnRead(IDecodeResult decodeResult);
	}

	public class BarcodeManager : Java.Lang.Object
	{
		static readonly List<IReadListener> ouvintes = new List<IReadListener>();

		/// <summary>The listeners the scanner delivers to now.</summary>
		public static IReadOnlyList<IReadListener> Ouvintes => ouvintes;

		public void AddReadListener(IReadListener listener) { if (!ouvintes.Contains(listener)) ouvintes.Add(listener); }
		public void RemoveReadListener(IReadListener listener) => ouvintes.Remove(listener);

		/// <summary>A read of the scanner: each listener gets it.</summary>
		public static void Ler(string codigo)
		{
			foreach (var ouvinte in ouvintes.ToArray()) ouvinte.OnRead(new Resultado(codigo));
		}

		class Resultado : IDecodeResult
		{
			public Resultado(string texto) => Text = texto;
			public string Text { get; }
		}
	}
}

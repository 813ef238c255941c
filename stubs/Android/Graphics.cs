// Stand-in for the Android host: Android.Graphics (colours, bitmaps).
using System;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;
		public Color(int argb) => this.argb = argb;

		public int ToArgb() => argb;
		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;

		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | red << 16 | green << 8 | blue);

		/// <summary>"#RRGGBB" or "#AARRGGBB", as Android reads them.</summary>
		public static Color ParseColor(string colorString)
		{
			var hex = colorString.TrimStart('#');
			if (hex.Length != 6 && hex.Length != 8) throw new ArgumentException("Unknown color");
			var valor = uint.Parse(hex, NumberStyles.HexNumber);
			return new Color(unchecked((int)(hex.Length == 6 ? 0xFF000000 | valor : valor)));
		}

		public override string ToString() => "#" + ((uint)argb).ToString("X8");
	}

	/// <summary>A bitmap read from a PNG file: its size and its bytes.</summary>
	public class Bitmap
	{
		public enum CompressFormat { Jpeg, Png, Webp }

		public int Width { get; }
		public int Height { get; }
		internal byte[] Bytes { get; }

		internal Bitmap(int largura, int altura, byte[] bytes) { Width = largura; Height = altura; Bytes = bytes; }

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.Bytes);

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			stream.Write(Bytes, 0, Bytes.Length);
			return true;
		}
	}

	public static class BitmapFactory
	{
		/// <summary>Null when the file is missing or is not a PNG, as Android answers for what it cannot decode.</summary>
		public static Bitmap DecodeFile(string pathName)
		{
			if (!File.Exists(pathName)) return null;
			var b = File.ReadAllBytes(pathName);
			if (b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G') return null;
			int Ler(int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
			return new Bitmap(Ler(16), Ler(20), b);
		}
	}
}

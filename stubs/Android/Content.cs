// Stand-in for the Android host: Android.Content (context, intents), .PM and .Res (resources,
// configuration, colour lists).
using System;
using System.Collections.Generic;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		Android.Content.Res.Resources recursos;

		public virtual Android.Content.Res.Resources Resources => recursos ??= new Android.Content.Res.Resources();
		public Android.Content.Res.Resources.Theme Theme { get; } = new Android.Content.Res.Resources.Theme();
		/// <summary>
		/// The package name is fixed in this stub.
		/// </summary>
		public string PackageName => "br.com.elreto.mobile";

		/// <summary>Every intent is recorded by the host; one naming an activity starts it.</summary>
		public void StartActivity(Intent intent) => Hospedeiro.Iniciar(intent);
	}

	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000, GrantReadUriPermission = 1, GrantWriteUriPermission = 2, GrantPersistableUriPermission = 0x40 }

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";

		public string Action { get; private set; }
		public Type Componente { get; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }

		public Intent() { }
		public Intent(string action) => Action = action;
		public Intent(Context packageContext, Type type) => Componente = type;

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

		public override string ToString() => $"{Action ?? Componente?.Name} {Data} {Type}".Trim();
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, FontScale = 0x40000000 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
	public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
	public class Configuration
	{
		/// <summary>
		/// The font scale starts at 1.3 here, rather than at the device's setting.
		/// </summary>
		public float FontScale { get; set; } = 1.3f;
		public void SetToDefaults() => FontScale = 1f;
	}

	public class DisplayMetrics
	{
		public float Density { get; set; } = 2f;
	}

	public class Resources
	{
		// The dimensions this device has, in pixels.
		static readonly Dictionary<string, int> dimensoes = new Dictionary<string, int> { ["status_bar_height"] = 48, ["navigation_bar_height"] = 96 };
		static readonly List<string> nomes = new List<string>(dimensoes.Keys);

		public Configuration Configuration { get; } = new Configuration();
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		/// <summary>
		/// Only the two listed dimensions resolve, to made-up ids. Any other name gives 0, as
		/// Android does for an unknown resource.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage) =>
			defType == "dimen" && defPackage == "android" && dimensoes.ContainsKey(name) ? 0x01050000 + nomes.IndexOf(name) : 0;

		public int GetDimensionPixelSize(int id) => dimensoes[nomes[id - 0x01050000]];

		/// <summary>
		/// Only the font scale is copied here; Android applies the whole configuration and metrics.
		/// </summary>
		public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) => Configuration.FontScale = config.FontScale;

		public class Theme
		{
			public TypedArray ObtainStyledAttributes(int[] attrs) =>
				new TypedArray(Array.ConvertAll(attrs, a => a == Android.Resource.Attribute.ActionBarSize ? 112f : 0f));
		}
	}

	public class TypedArray
	{
		readonly float[] valores;
		public TypedArray(float[] valores) => this.valores = valores;
		public float GetDimension(int index, float defValue) => valores[index] == 0 ? defValue : valores[index];
		public void Recycle() { }
	}

	public class ColorStateList
	{
		public Android.Graphics.Color Cor { get; }
		ColorStateList(Android.Graphics.Color cor) => Cor = cor;
		public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
	}
}

// Stand-in for the Android host: Android.Runtime, Android.Provider, Android.Resource and Java.*.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Attribute
		{
			public const int ActionBarSize = 0x010102eb;
		}
	}
}

namespace Java.Lang
{
	public class Object : IDisposable
	{
		/// <summary>
		/// Does nothing here; in Xamarin.Android, Dispose releases the reference to the Java peer
		/// object.
		/// </summary>
		public void Dispose() { }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string pathname) => AbsolutePath = System.IO.Path.GetFullPath(pathname);
		public string AbsolutePath { get; }
	}
}

namespace Java.Util
{
	public class UUID : Java.Lang.Object
	{
		readonly Guid valor;
		UUID(Guid valor) => this.valor = valor;
		public static UUID FromString(string name) => new UUID(Guid.Parse(name));
		public override string ToString() => valor.ToString();
	}
}

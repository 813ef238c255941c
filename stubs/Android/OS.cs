// Stand-in for the Android host: Android.OS (bundles, build version, strict mode, storage).
using System.IO;

namespace Android.OS
{
	public class Bundle { }
	public class PersistableBundle { }

	public enum BuildVersionCodes { Lollipop = 21, R = 30, Tiramisu = 33 }

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
		}
	}

	public static class StrictMode
	{
		public static VmPolicy Politica { get; private set; }
		public static void SetVmPolicy(VmPolicy policy) => Politica = policy;

		public sealed class VmPolicy
		{
			public sealed class Builder
			{
				public VmPolicy Build() => new VmPolicy();
			}
		}
	}

	public static class Environment
	{
		/// <summary>Whether the user granted the all-files access; the host or a test sets it.</summary>
		public static bool IsExternalStorageManager { get; set; }

		/// <summary>The shared storage, under the folder the host chose.</summary>
		public static Java.IO.File ExternalStorageDirectory
		{
			get
			{
				var pasta = Path.Combine(Hospedeiro.Pasta, "sdcard");
				Directory.CreateDirectory(pasta);
				return new Java.IO.File(pasta);
			}
		}
	}
}

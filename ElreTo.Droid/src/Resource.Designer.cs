#pragma warning disable 1591

namespace ElreTo.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable
		{
			public const int dialog_background = 2131165312;
		}

		public partial class Layout
		{
			public const int Tabbar = 2131427420;
			public const int Toolbar = 2131427421;
		}
	}
}

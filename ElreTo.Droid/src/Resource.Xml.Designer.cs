#pragma warning disable 1591

namespace ElreTo.Droid
{
	/// <summary>
	///  This should not be referenced from user code directly, please use R.* instead.
	/// </summary>
	public partial class Resource
	{

		public partial class Styleable
		{
			
			private Styleable ()
			{
			}
			
		}
		
		/// <summary>This class contains the XML files embedded during compilation.</summary>
		public partial class Xml
		{
			
			/// <summary>"@xml/image_share_filepaths"</summary>
			public const int image_share_filepaths = 2131820544;
			
			/// <summary>"@xml/network_security_config"</summary>
			public const int network_security_config = 2131820545;
			
			/// <summary>"@xml/provider_paths"</summary>
			public const int provider_paths = 2131820546;
			
			/// <summary>"@xml/standalone_badge"</summary>
			public const int standalone_badge = 2131820547;
			
			/// <summary>"@xml/standalone_badge_gravity_bottom_end"</summary>
			public const int standalone_badge_gravity_bottom_end = 2131820548;
			
			/// <summary>"@xml/standalone_badge_gravity_bottom_start"</summary>
			public const int standalone_badge_gravity_bottom_start = 2131820549;
			
			/// <summary>"@xml/standalone_badge_gravity_top_start"</summary>
			public const int standalone_badge_gravity_top_start = 2131820550;
			
			/// <summary>"@xml/standalone_badge_offset"</summary>
			public const int standalone_badge_offset = 2131820551;
			
			/// <summary>"@xml/xamarin_essentials_fileprovider_file_paths"</summary>
			public const int xamarin_essentials_fileprovider_file_paths = 2131820552;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591

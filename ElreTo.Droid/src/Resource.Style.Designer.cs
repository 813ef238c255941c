#pragma warning disable 1591

namespace ElreTo.Droid {
	
	
	/// <summary>
	///  Helper class that holds all assigned resource ids
	/// </summary>
	public partial class Resource {
		
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591

#pragma warning disable 1591

namespace Caltafen.uReset.Authenticator.Android {
	
	
	public partial class Resource {
		
		public partial class Style {
			
			// aapt resource value: 0x7F030000
			public const int MainTheme = 2130903040;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}

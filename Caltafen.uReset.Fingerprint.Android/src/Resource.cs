#pragma warning disable 1591

namespace Caltafen.uReset.Fingerprint.Android {

	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource ()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}

		public partial class Drawable {

			// aapt resource value: 0x7F020000
			public const int notification_icon = 2130837504;

			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable() {
			}
		}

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
#pragma warning restore 1591

#pragma warning disable 1591

namespace DrateRix.Droid {
	
	
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080013
			public const int hide = 2131230739;
			
			// aapt resource value: 0x7f080046
			public const int notification_logo = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int show = 2131230791;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Styleable {
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f100000
			public const int file_paths = 2131755008;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591

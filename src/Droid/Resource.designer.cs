#pragma warning disable 1591

namespace TorvaNia.Droid
{
	
	
	public partial class Resource
	{
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int ic_back_white_24 = 2130837504;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f030000
			public const int PatternValidation = 2130903040;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Style
		{
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
		
		public class Xml
		{
			
			// aapt resource value: 0x7f070000
			public const int file_paths = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int ua_default_actions = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int ua_default_channels = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int ua_notification_button_overrides = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int ua_notification_buttons = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int xamarin_essentials_fileprovider_file_paths = 2131165189;
			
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

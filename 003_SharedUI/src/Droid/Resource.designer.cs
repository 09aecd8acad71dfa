#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("SharedUI.Droid.Resource", IsApplication=false)]

namespace SharedUI.Droid
{
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	public partial class Resource
	{
		
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		private Resource()
		{
		}
		
		public partial class Color
		{
			
			// aapt resource value: 0x7f040000
			public static int button_text_color_gray = 2130968576;
			
			// aapt resource value: 0x7f040001
			public static int pull_down_refresh_color_blue = 2130968577;
			
			// aapt resource value: 0x7f040002
			public static int pull_down_refresh_color_green = 2130968578;
			
			// aapt resource value: 0x7f040003
			public static int pull_down_refresh_color_orange = 2130968579;
			
			// aapt resource value: 0x7f040004
			public static int pull_down_refresh_color_purple = 2130968580;
			
			private Color()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public static int button_white_rect = 2130837504;
			
			// aapt resource value: 0x7f020001
			public static int drop_shadow_down = 2130837505;
			
			// aapt resource value: 0x7f020002
			public static int drop_shadow_up = 2130837506;
			
			// aapt resource value: 0x7f020003
			public static int ic_action_next_item = 2130837507;
			
			// aapt resource value: 0x7f020004
			public static int input_num_view_button = 2130837508;
			
			// aapt resource value: 0x7f020005
			public static int segment_button_center = 2130837509;
			
			// aapt resource value: 0x7f020006
			public static int segment_button_left = 2130837510;
			
			// aapt resource value: 0x7f020007
			public static int segment_button_right = 2130837511;
			
			private Drawable()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f050000
			public static int back = 2131034112;
			
			// aapt resource value: 0x7f050001
			public static int back_border = 2131034113;
			
			// aapt resource value: 0x7f050002
			public static int back_pressed = 2131034114;
			
			private Id()
			{
			}
		}
		
		public partial class Styleable
		{
			
			public static int[] ScrollableView = new int[] {
					16842873};
			
			private Styleable()
			{
			}
		}
		
		public partial class Xml
		{
			
			// aapt resource value: 0x7f0f0000
			public static int xamarin_essentials_fileprovider_file_paths = 2131689472;
			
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

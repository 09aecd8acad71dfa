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
		
		public partial class Styleable
		{
			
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

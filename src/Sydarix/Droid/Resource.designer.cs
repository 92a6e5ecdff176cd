#pragma warning disable 1591

namespace TorvaNia.Sydarix.Droid {
	
	
	/// <summary>
	/// Class containing all references to resources in the
	/// Resources folder and its subfolders. The Resources folder
	/// and its subfolder are searched in a particular order for
	/// resources. The first match wins, the rest are ignored.<br/>
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.ResourceDesigner", "1.0.0.0")]
	[System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			global::Xamarin.Android.Crashlytics.ResourceIdManager.UpdateIdValues();
		}
		
		/// <summary>Vector drawable resources.</summary>
		///  <remarks>
		///  <para>Items can be added as new drawable resources are created.</para>
		///  </remarks>
		public partial class Drawable {
		}
	}
}
#pragma warning restore 1591

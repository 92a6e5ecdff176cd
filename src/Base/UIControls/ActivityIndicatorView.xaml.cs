/*
 * Code-behind for a XAML-compiled content view whose whole layout comes from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivityIndicatorView : ContentView
	{
		public ActivityIndicatorView()
		{
			InitializeComponent();
		}
	}
}

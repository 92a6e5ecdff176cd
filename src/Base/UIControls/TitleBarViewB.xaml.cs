/*
 * A title bar whose left, center and right slots take any View through three properties that read
 * and write the Content of matching containers declared in the XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TitleBarViewB : ContentView {
		public TitleBarViewB() {
			InitializeComponent();
            // Sized once at construction from the iOS status bar height; this must follow
            // InitializeComponent, which creates the named StatusBar element.
            this.StatusBar.HeightRequest = TorvaNia.Base.Services.Screen.iOSStatusBarHeight;
        }

        public View TitleBarLeftArea {
            get => this.TitleBarLeftAreaContainer.Content;
            set => this.TitleBarLeftAreaContainer.Content = value;
        }

        public View TitleBarCenterArea {
            get => this.TitleBarCenterAreaContainer.Content;
            set => this.TitleBarCenterAreaContainer.Content = value;
        }

        public View TitleBarRightArea {
            get => this.TitleBarRightAreaContainer.Content;
            set => this.TitleBarRightAreaContainer.Content = value;
        }
    }
}

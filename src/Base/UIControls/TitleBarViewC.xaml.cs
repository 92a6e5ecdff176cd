/*
 * Title bar with a spacer sized to the iOS status bar height and three slots (left, center, right)
 * whose views go into named containers from the XAML.
 */
using Xamarin.Forms;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.UIControls {
    public partial class TitleBarViewC : ContentView {
        public TitleBarViewC() {
            InitializeComponent();
            // Must follow InitializeComponent, which creates StatusBar.
            StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
        }

        public View TitleBarLeftArea {
            set { TitleBarLeftAreaContainer.Content = value; }
            get { return TitleBarLeftAreaContainer.Content; }
        }
        public View TitleBarCenterArea {
            set { TitleBarCenterAreaContainer.Content = value; }
            get { return TitleBarCenterAreaContainer.Content; }
        }
        public View TitleBarRightArea {
            set { TitleBarRightAreaContainer.Content = value; }
            get { return TitleBarRightAreaContainer.Content; }
        }
    }
}

/*
 * Title bar view whose XAML defines a status-bar spacer and three containers; the left, center and
 * right area properties read and replace those containers' content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Services;
namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleBarViewA : ContentView
    {

        public TitleBarViewA()
        {
            InitializeComponent();

            // Must run after InitializeComponent, which assigns the XAML-named StatusBar element;
            // the spacer height comes from Screen.iOSStatusBarHeight.
            StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
        }

        public View TitleBarLeftArea
        {
            get => TitleBarLeftAreaContainer.Content;
            set => TitleBarLeftAreaContainer.Content = value;
        }
        public View TitleBarCenterArea
        {
            get => TitleBarCenterAreaContainer.Content;
            set => TitleBarCenterAreaContainer.Content = value;
        }
        public View TitleBarRightArea
        {
            get => TitleBarRightAreaContainer.Content;
            set => TitleBarRightAreaContainer.Content = value;
        }
    }
}

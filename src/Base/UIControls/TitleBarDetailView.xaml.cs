/*
 * Code-behind for a title bar view that exposes its XAML menu icon area, back button area and
 * title label to callers. The constructor sizes the status bar strip, and each view getter labels
 * its element for accessibility before returning it.
 */
using TorvaNia.Base.Services;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    public partial class TitleBarDetailView : ContentView
    {
        public TitleBarDetailView()
        {
            InitializeComponent();

            LabelArea.Padding = new Thickness(10, 0);
            // The spacer's height comes from Screen.iOSStatusBarHeight.
            StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
        }

        public View MenuIcon
        {
            get
            {
                // Accessibility name and tree inclusion are set on every read, so they only apply
                // once a caller has read this property.
                MenuIconArea.SetValue(AutomationProperties.NameProperty, "menu list button");
                MenuIconArea.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                return MenuIconArea;
            }
        }

        public View BackBtn
        {
            get
            {
                BackBtnArea.SetValue(AutomationProperties.NameProperty, "back button");
                BackBtnArea.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                return BackBtnArea;
            }
        }

        public string TitleBarText
        {
            // No separate field holds the title; it is read from and written to the label
            // directly.
            get => TitleBarLabel.Text;
            set => TitleBarLabel.Text = value;
        }
    }
}

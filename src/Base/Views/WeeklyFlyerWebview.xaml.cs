/*
 * Shows a fixed weekly-ad web page in a WebView sized to the screen below the title bar, and goes
 * home on back.
 */
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Controllers;

namespace TorvaNia.Base.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WeeklyFlyerWebview : BasePage
    {
        public WeeklyFlyerWebview()
        {
            InitializeComponent();
            TitleBar.TitleBarText = "Weekly Ad";

            // Height subtracts the title bar so the browser fills the rest of the screen without
            // overlapping it.
            WebView browser = new WebView
            {
                Source = "http://flyers.grocer.example/h/m/grocer?locale=en&type=4",
                HeightRequest = Services.Screen.Height - Services.Screen.TitleBarHeight,
                WidthRequest = Services.Screen.Width
            };

            this.mainView.Children.Add(browser);
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            // Navigation home runs behind the activity indicator; the awaited completed task only
            // gives the lambda an await.
            await ShowActivityIndicator(async () =>
            {
                NavController.GoHome();
                await Task.FromResult(true);
            });
            return true;
        }
    }
}

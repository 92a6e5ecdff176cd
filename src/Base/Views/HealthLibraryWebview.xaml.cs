/*
 * Shows a page with an external health site in a web view below the title bar, and sends the user
 * home on back.
 */
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HealthLibraryWebview : BasePage
    {
        public HealthLibraryWebview()
        {
            InitializeComponent();
            TitleBar.TitleBarText = "Health Library";

            // Height subtracts the title bar so that the web view and title bar together span the
            // screen height.
            var browser = new WebView()
            {
                Source = "http://m.medlineplus.gov",
                HeightRequest = Screen.Height - Screen.TitleBarHeight,
                WidthRequest = Screen.Width
            };

            mainView.Children.Add(browser);



        }
        protected override async Task<bool> OnBackActionAsync()
        {
            // The awaited Task.FromResult only gives the async lambda something to await around
            // the GoHome call.
            await ShowActivityIndicator(async () =>
            {
                NavController.GoHome();
                await Task.FromResult(true);
            }, null, false);
            return true;
        }
    }
}

/*
 * Shows a titled page that loads a URL in a web view sized to fill the screen below the title bar,
 * and swaps in a short notice when navigation fails. The Navigated handler ignores URLs that
 * exactly match a listed entry after Uri normalization, and acts only while the web view is still
 * visible. Going back runs home navigation inside the activity indicator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorvaNia.Base.Services;
using TorvaNia.Base.Controllers;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
    public partial class WebViewPage : BasePage
    {
        private List<string> _exceptionDomains = new List<string>()
        {
            "https://medlineplus.gov",
            "https://m.medlineplus.gov"
        };
        public WebViewPage(string titleText, string url)
        {
            InitializeComponent();


            TitleBar.TitleBarText = titleText;

            // Height subtracts the title bar height so the web view and the title bar together fit
            // the screen height.
            var webview = new WebView()
            {
                Source = url,
                HeightRequest = Screen.Height - Screen.TitleBarHeight,
                WidthRequest = Screen.Width,
            };

            mainView.Children.Add(webview);

            webview.Navigated += (sender, e) =>
            {
                if (IsExceptionDomain(e.Url))
                    return;

                if (e.Result == WebNavigationResult.Failure && webview.IsVisible)
                {
                    webview.IsVisible = false;

                    // Only the first failure, which hides the web view, appends the notice, so
                    // later failures do not show the message again.
                    this.mainView.Children.Add(BuildErrorView(titleText));
                }
            };
        }

        private bool IsExceptionDomain(string eventUrl)
        {
            if (string.IsNullOrWhiteSpace(eventUrl))
                return false;

            // AbsoluteUri normalizes both sides, for example by adding a trailing slash to a bare
            // host, so equal addresses compare equal; a relative or malformed string makes the Uri
            // constructor throw.
            var url = new Uri(eventUrl).AbsoluteUri;

            foreach (string s in _exceptionDomains)
            {
                string exceptionUrl = new Uri(s).AbsoluteUri;

                if (exceptionUrl == url)
                    return true;
            }

            return false;
        }

        private View BuildErrorView(string titleText)
        {
            var sl = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["FormView"],
            };

            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Spacing = 0,
            };
            sl.Children.Add(stackLayout);

            var notFoundLabel = new Label
            {
                Text = "URLs are required to be secure",
                Style = (Style)Application.Current.Resources["BaseLabel"]
            };
            stackLayout.Children.Add(notFoundLabel);

            return sl;
        }

        /// <summary>
        /// Returns true only after the indicator call, including GoHome, has finished.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.GoHome();

                await Task.FromResult<bool>(true);
            }, null, false);

            return true;
        }
    }
}

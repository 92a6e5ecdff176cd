/*
 * Root page built from compiled XAML that hides the navigation bar after its controls are created.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : ContentPage
    {
        private Services.IAnalytics Analytics = DependencyService.Get<Services.IAnalytics>();

        public RootPage()
        {
            InitializeComponent();
            // An enclosing NavigationPage reads this attached property; without it, a bar would
            // show above this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.i18n;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountTOS : BasePage
    {
        /// <summary>
        /// Shared account-creation state passed in by the previous step; Accept marks it and hands
        /// it on to AccountController.
        /// </summary>
        public CreateAccountModel Data { get; set; }

        public CreateAccountTOS(CreateAccountModel data)
        {
            Data = data;
            Content.BindingContext = this;
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("AccountTOS_Title");
        }

        async void Accept_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // The flag is set on the shared model before CreateAccountControl reads it, so the
                // page built next comes from data that records the acceptance.
                Data.IsAcceptedTOS = true;
                NavController.SwitchPage(await AccountController.CreateAccountControl(Data), true);
            });
        }

        async void ViewTerms_Clicked(object sender, EventArgs e)
        {
            // If the company info has no terms URL, the button does nothing and no dialog is
            // shown.
            if (!String.IsNullOrEmpty(HomeController.CompanyInfo.nvcTermsOfServiceURL))
            {
                string title = AppResources.Get("AccountTOS_AlertTitle");
                string alertMessage = AppResources.Get("AccountTOS_AlertDialogue");
                bool results = await ShowDialog(title, alertMessage, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
                // The link opens only when the user picks the "yes" option, passed as the third
                // argument to ShowDialog.
                if (results)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.nvcTermsOfServiceURL);
                }
            }
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Cancel leaves the flow by asking AccountController.Validate(false) for the page
                // to switch to.
                NavController.SwitchPage(await AccountController.Validate(false), false);
            });
        }

        /// <summary>
        /// Back takes the same path as Cancel and returns true once the page switch has been
        /// awaited.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(false), false);
            });
            return true;
        }
    }
}

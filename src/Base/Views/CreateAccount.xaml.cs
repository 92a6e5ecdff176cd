/*
 * Code-behind for the account-creation page: the constructor binds the page to itself and fills
 * the title, birth date and password instructions from the given model. Create validates the typed
 * birth date, stores it in the shared model and navigates to the page the account controller
 * returns. Cancel and back both switch to the page from the controller's validation.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using TorvaNia.Base.UIControls;

namespace TorvaNia.Base.Views
{
    public partial class CreateAccount : BasePage
    {
        public double LabelWidth => 100;
        public CreateAccountModel Data { get ; set ; }

        public CreateAccount(CreateAccountModel data)
        {
            // Data is set before binding so that bindings read the supplied model.
            Data = data;

            // IMPORTANT: This must come before InitializeComponent or Binding will not work correctly
            Content.BindingContext = this;

            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("CreateAccount_Title");

            // A minimum date means no birth date was entered, so the field is shown empty rather
            // than holding that date.
            if (data.Dob == DateTime.MinValue)
            {
                Dob.Text = string.Empty;
            }

            // Company-specific requirements win, and a null or empty value falls back to the
            // localized default text.
            string passwordRequirementsText = HomeController.CompanyInfo.passwordRequirements;
            if (string.IsNullOrEmpty(passwordRequirementsText))
            {
                passwordRequirementsText = AppResources.Get("CreateAccount_PasswordRestrictionsLong");
            }

            PasswordInstructions.Text = passwordRequirementsText;
        }

        /// <summary>
        /// Each read of this property builds a new command, which hands the same model to the store
        /// search.
        /// </summary>
        public Command StoreClicked => new Command (() => {
            var process = new StoreLocatorModel();
            process.Process = MainProcesses.Patient;
            process.ProcessModel = Data;

            NavController.SwitchPage((StoreLocatorController.ShowStoreSearch(process)), true, 1);
        });

        private async void Create_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // An invalid date shows an alert and returns before the model is changed.
                if (!Validator.Instance.Date.IsValidDateOfBirth(Dob.Text))
                {
                    await ShowAlertAsync(
                        AppResources.Get("CreateAccount_AlertTitle"),
                        AppResources.Get("Label_InvalidBirthdate"));
                    return;
                }

                // The birth date is written only after validation passes.
                Data.Dob = SafeConvert.ToDateTime(Dob.Text);
                Data.IsEnteredInfo = true;

                var page = await AccountController.CreateAccountControl(Data);
                
                NavController.SwitchPage((page), true, 1);

            }, AppResources.Get("CreateAccount_AlertTitle"), false);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                var page = await AccountController.Validate(false);

                NavController.SwitchPage((page), false );

            }, null, false);
        }

        protected async override Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                var page = await AccountController.Validate(false);

                NavController.SwitchPage((page), false);

            }, null, false);

            // Reports true only after the awaited navigation work has finished.
            return true;
        }

    }
}

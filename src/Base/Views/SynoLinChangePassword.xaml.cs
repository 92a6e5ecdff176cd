/*
 * Lets the user change their password. The constructor shows the password requirements, using the
 * company's text or a localized default, and shows or hides Cancel according to its flag. Send
 * checks the three fields locally, submits the old and new passwords, confirms success and returns
 * home. Cancel and the back action run the same steps: they validate the account again and switch
 * to whichever page that returns.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynoLinChangePassword : BasePage
    {
        /// <summary>
        /// Fixed width of 90. Bindings can read it because the content's binding context is this
        /// page.
        /// </summary>
        public double LabelWidth { get { return 90; } }

        public SynoLinChangePassword(bool showCancelBtn)
        {
            Content.BindingContext = this;

            InitializeComponent();

            TitleBar.TitleBarText = TorvaNia.Base.i18n.AppResources.Get("SynoLin_ChangePassword_Title");

            // The company's requirement text is used unless it is null or empty. In that case the
            // short localized restrictions string is shown instead.
            var restrictions = HomeController.CompanyInfo.passwordRequirements;
            if(string.IsNullOrEmpty(restrictions))
                restrictions = i18n.AppResources.Get("CreateAccount_PasswordRestrictionsShort");

            PasswordInstructions.Text = restrictions;

            // Cancel is both visible and enabled only when the constructor flag is true.
            CancelButton.IsVisible = showCancelBtn;
            CancelButton.IsEnabled = showCancelBtn;

            CanNavigateAway(showCancelBtn);
        }

        async void Send_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // All three fields are required. If any is null or empty, an alert is shown and
                // the handler returns before any request is sent.
                if (string.IsNullOrEmpty(OldPassword.Text) || string.IsNullOrEmpty(Password.Text) || string.IsNullOrEmpty(PasswordConfirm.Text))
                {
                    await ShowAlertAsync(i18n.AppResources.Get("SynoLin_ChangePassword_AlertTitle"), i18n.AppResources.Get("RecoverPassword_NoInfo"));
                    return;
                }
                // This is an exact, case-sensitive string comparison.
                if (Password.Text != PasswordConfirm.Text)
                {
                    await ShowAlertAsync(i18n.AppResources.Get("SynoLin_ChangePassword_AlertTitle"), i18n.AppResources.Get("CreateAccount_PasswordNoMatch"));
                    return;
                }

                // The success alert and GoHome run only after this await completes without
                // throwing.
                await AccountController.SubmitSynoLinChangePassword(OldPassword.Text, Password.Text);

                await ShowAlertAsync(i18n.AppResources.Get("SynoLin_ChangePassword_AlertTitle"), i18n.AppResources.Get("SynoLin_ChangePassword_Success"));
                NavController.GoHome();
            }, TorvaNia.Base.i18n.AppResources.Get("SynoLin_ChangePassword_AlertTitle"), false);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                var nextPage = await AccountController.Validate(false);
                NavController.SwitchPage(nextPage, false);
            }, null, false);
        }

        /// <summary>
        /// Reports true after switching to the validated page, the same path that Cancel takes.
        /// </summary>
        protected override async System.Threading.Tasks.Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                var nextPage = await AccountController.Validate(false);
                NavController.SwitchPage(nextPage, false);
            }, null, false);

            return true;
        }

    }

}

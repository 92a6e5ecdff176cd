/*
 * Runs a password-recovery page that takes a user name or email, checks it, submits it through
 * AccountController and shows the reply in an alert. Send, Cancel and the back action each run
 * inside ShowActivityIndicator and end by handing the result of AccountController.Validate(false)
 * to NavController.SwitchPage. Send passes true as the second SwitchPage argument, while Cancel
 * and back pass false.
 */
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynoLinRecoverPassword : BasePage
    {
        /// <summary>
        /// A fixed width that XAML can bind to, because the page's content uses this page as its
        /// binding context.
        /// </summary>
        public double LabelWidth
        {
            get { return 90; }
        }

        public SynoLinRecoverPassword()
        {
            // Binding context
            Content.BindingContext = this;

            InitializeComponent();

            TitleBar.TitleBarText = AppResources.Get("SynoLin_RecoverPassword_Title");
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // When both fields are empty, nothing is submitted and only the alert is shown.
                if (string.IsNullOrEmpty(UserName.Text) && string.IsNullOrEmpty(Email.Text))
                {
                    // There is no information
                    await ShowAlertAsync(AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), AppResources.Get("RecoverPassword_NoInfo"), null, TextAlignment.Center);
                    return;
                }

                // Validate email
                if (!string.IsNullOrEmpty(Email.Text))
                {
                    // Verify that the email is in a valid format
                    if (!Validator.Instance.Email.IsValid(Email.Text))
                    {
                        // An email is checked only when one was typed, so a bad email stops the
                        // request even if a user name is also filled in.
                        await ShowAlertAsync(AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), AppResources.Get("Label_InvalidEmail"), null, TextAlignment.Center);
                        return;
                    }
                }

                string userName = string.IsNullOrEmpty(UserName.Text) ? Email.Text : UserName.Text;
                // The returned response is appended after the success text in the following alert.
                var response = await AccountController.SubmitSynoLinRecoverPassword(userName);

                // Send alert
                await ShowAlertAsync(AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), string.Format("{0} {1}", AppResources.Get("SynoLin_RecoverPassword_Success"), response), null, TextAlignment.Center);

                // Move the user back to the login page
                NavController.SwitchPage(await AccountController.Validate(false), true, 1);

            }, AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), false);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(false), false, 1);

            }, null, false);
        }

        /// <summary>
        /// Reports true once the navigation inside the activity indicator has finished.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
                {
                    NavController.SwitchPage(await AccountController.Validate(false), false, 1);

                },
                null,
                false);

            return true;
        }
    }
}

/*
 * Collects a user's account details and a new password, checks them locally, and submits a
 * password reset. Send_Clicked runs each check in turn inside ShowActivityIndicator and stops at
 * the first one that fails, showing an alert for it. Cancel and the back action skip submission
 * and both switch to the page returned by AccountController.Validate(false).
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.Views
{
    public partial class PasswordRecovery : BasePage
    {
        public double LabelWidth => 90;

        public PasswordRecovery()
        {
            // Makes this page the binding context of the base content, so page members such as
            // LabelWidth are visible to bindings.
            base.Content.BindingContext = this;
            InitializeComponent();

            this.TitleBar.TitleBarText = AppResources.Get("RecoverPassword_Title");
        }

        async void Send_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // All seven fields are required; a whitespace-only entry still passes this check.
                if (string.IsNullOrEmpty(this.UserName.Text) || string.IsNullOrEmpty(this.LastName.Text) || string.IsNullOrEmpty(this.Email.Text) || string.IsNullOrEmpty(this.Phone.Text) || string.IsNullOrEmpty(this.ZipCode.Text) || string.IsNullOrEmpty(this.Password.Text) || string.IsNullOrEmpty(this.PasswordConfirm.Text))
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("RecoverPassword_NoInfo"));
                    return;
                }

                if (!TorvaNia.Base.Services.Validator.Instance.Email.IsValid(this.Email.Text))
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("Label_InvalidEmail"));
                    return;
                }

                // The cleaned phone value, not the raw text, is validated here and later
                // submitted.
                var phone = TorvaNia.Base.Services.Validator.Instance.PhoneNumber.Clean(this.Phone.Text);
                if (!TorvaNia.Base.Services.Validator.Instance.PhoneNumber.IsValid(phone))
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("Label_InvalidPhone"));
                    return;
                }

                if (!TorvaNia.Base.Services.Validator.Instance.ZipCode.IsValid(this.ZipCode.Text))
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("Label_InvalidZipCode"));
                    return;
                }

                // Exact string comparison, reached only after every earlier check has passed.
                if (this.Password.Text != this.PasswordConfirm.Text)
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("CreateAccount_PasswordNoMatch"));
                    return;
                }

                // The success alert and navigation run only after this submission has completed.
                await AccountController.SubmitPasswordReset(this.UserName.Text, this.Email.Text, this.LastName.Text, phone, this.ZipCode.Text, this.Password.Text);
                await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("RecoverPassword_Success"));
                // Passes true to SwitchPage, while the cancel and back paths pass false.
                NavController.SwitchPage(await AccountController.Validate(false), true);
            }, AppResources.Get("RecoverPassword_AlertTitle"), false);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(false), false);
            });
        }

        /// <summary>
        /// Runs the same navigation as Cancel, then returns true once that navigation has been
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

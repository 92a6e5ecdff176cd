/*
 * Runs the login page. Once built, it works out whether to show a fingerprint login button:
 * biometrics must be enabled in the config, the user must have opted in, the device must support
 * it, and a username must be saved in secure storage. Unless the page was opened from the profile,
 * it may also start fingerprint login straight away. Each button logs an analytics event, asks
 * AccountController for the next page and passes it to NavController.SwitchPage. Async calls run
 * inside ShowActivityIndicator.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Configs;
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    /// <summary>
    /// Represents the page shown for account login and creation
    /// </summary>
    public partial class AccountLogin : BasePage
    {
        /// <summary>
        /// Set from the constructor and passed to AccountController.Login, so the controller knows
        /// the login started from settings.
        /// </summary>
        bool FromSettings = false;

        bool fingerPrintEligible = false;

        /// <summary>
        /// The page's content is bound to this page, so raising OnPropertyChanged lets the
        /// fingerprint button appear or hide once the async check finishes.
        /// </summary>
        public bool FingerPrintEligible
        {
            get { return fingerPrintEligible; }
            set
            {
                fingerPrintEligible = value;
                OnPropertyChanged();
            }
        }

        public AccountLogin(bool fromSettings = false, bool fromProfile = false)
        {
            // SetFingerPrintButton is async void and returns at its first await, so
            // FingerPrintEligible may only become true after the constructor has returned.
            SetFingerPrintButton();
            Content.BindingContext = this;
            FromSettings = fromSettings;
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("AccountLogin_Title");
            // Opening from the profile skips the automatic fingerprint prompt, while the button
            // can still be shown.
            if(AppConfigs.IsBiometricsEnabled && !fromProfile)
            {
                CheckForFingerprint();
            }          
        }

        /// <summary>
        /// Starts fingerprint login with no user action, but only if the sensor is available and a
        /// username is stored. Unlike SetFingerPrintButton, it does not check
        /// SessionSettings.UseFingerPrint.
        /// </summary>
        private async void CheckForFingerprint()
        {
            if (await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(true))
            {
                // The secure-storage key includes the brand name, so each brand keeps its own
                // saved username.
                if (!string.IsNullOrEmpty(await SecureStorage.GetAsync($"{AppText.Get("BrandName")}_rxtouch_username")))
                {
                    await ShowActivityIndicator(async () => 
                    {
                        NavController.SwitchPage(await AccountController.LoginWithFingerPrint()); 
                    });
                }
            }
        }

        private async void SetFingerPrintButton()
        {
            // Reset first so the button stays hidden unless every check below passes.
            FingerPrintEligible = false;
            if (AppConfigs.IsBiometricsEnabled && SessionSettings.UseFingerPrint)
            {
                if (await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(true))
                {
                    if (!string.IsNullOrEmpty(await SecureStorage.GetAsync($"{AppText.Get("BrandName")}_rxtouch_username")))
                    {
                        FingerPrintEligible = true;
                    }
                }
            }
        }

        private async void Login_Clicked(object sender, EventArgs e)
        {
            // If either field is empty, the user gets an alert and the controller is never called.
            if (string.IsNullOrEmpty(Username.Text) || string.IsNullOrEmpty(Password.Text))
            {
                await ShowAlertAsync(AppResources.Get("AccountLogin_AlertTitle"), AppResources.Get("AccountLogin_NoInfo"));
            }
            else
            {
                Analytics.LogInfo("Button_Login", "Login Clicked");
                await ShowActivityIndicator(async () => 
                { 
                    // The controller returns the page to switch to, and the page then hands it to
                    // the navigator.
                    NavController.SwitchPage(await AccountController.Login(Username.Text, Password.Text, FromSettings));
                });
            }
        }

        private async void Biometric_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_FPLogin", "Biometric login clicked");
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.LoginWithFingerPrint());
            });
        }
        
        private async void CreateAccount_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Create_Account", "Create account clicked");
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.CreateAccountControl());
            });
        }

        /// <summary>
        /// This runs synchronously because ShowPasswordReset returns a page directly, so no
        /// activity indicator is needed.
        /// </summary>
        private void RecoverPassword_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Password_Recovery", "Password recover clicked");
            NavController.SwitchPage(AccountController.ShowPasswordReset());
        }

        private void SynoLin_RecoverUsername_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Recover_Username", "Recover username clicked");
            NavController.SwitchPage(AccountController.ShowSynoLinRecoverUsername());
        }

        private void SynoLin_RecoverPassword_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Recover_Password", "Recover password clicked");
            NavController.SwitchPage(AccountController.ShowSynoLinRecoverPassword());
        }

        /// <summary>
        /// Returning true marks the back action as handled, so the page goes home instead of using
        /// the default back behaviour.
        /// </summary>
        protected async override Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
                {
                    NavController.GoHome();
                    // This only gives the async lambda something to await, since GoHome is
                    // synchronous.
                    await Task.FromResult(true);
                });
            return true;
        }
    }
}

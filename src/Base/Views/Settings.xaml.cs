/*
 * Shows the account and app settings page, using its own public properties as the XAML binding
 * source. The constructor reads the signed-in account and company info into flags that decide
 * which rows are visible, then sets checkbox states once the XAML controls exist. The push,
 * fingerprint and SMS checkbox handlers write changes back to the settings stores, and the SMS
 * opt-out goes through a confirmation dialog and a server call. OnAppearing re-reads SMS state
 * whenever the page is shown again, and tapping the version label reveals build details and then
 * triggers test crashes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : BasePage
    {
        public TorvaNia.RxWebApi.UserAccount Model { get; set; }
        public bool IsLoggedIn { get; set; }
        public bool NotLoggedIn { get; set; }
        public bool IsLoggedInRxSMS { get; set; }        
        public int BindingHeight { get; set; }
        public bool ContainsHipaa { get; set; }
        public bool ContainsSupportNumber { get; set; }
        public bool ContainsSupportNumberPrompt { get; set; }
        public bool ContainsFeedbackEmail { get; set; }
        public bool IsShowChangePasswordButton { get; set; }
        public bool IsShowResetPasswordButton { get; set; }

        public bool IsShowContactUs { get; set; }
        public string SupportNumberPrompt { get; set; }

        /// <summary>
        /// Pending means SMS is turned on but not yet confirmed; for example smsenabled set to 1
        /// with smsconfirmed missing gives true.
        /// </summary>
        public bool IsPending { get { return SMSEnabled && !SMSConfirmed; } }
        public bool IsNotPending { get { return !IsPending; } }

        public bool SMSEnabled
        {
            // A null model, null settings or an absent key all read as false, so a logged-out user
            // always sees SMS off.
            get { return Model != null && Model.Settings != null && Model.Settings.ContainsKey("smsenabled") && SafeConvert.ToBool(Model.Settings["smsenabled"]); }
            // With no model or settings dictionary the write is silently dropped, and the getter
            // keeps returning false.
            set { if (Model != null && Model.Settings != null) { Model.Settings["smsenabled"] = value ? 1 : 0; } }
        }

        public bool SMSConfirmed
        {
            get { return Model != null && Model.Settings != null && Model.Settings.ContainsKey("smsconfirmed") && SafeConvert.ToBool(Model.Settings["smsconfirmed"]); }
            set { if (Model != null && Model.Settings != null) { Model.Settings["smsconfirmed"] = value ? 1 : 0; } }
        }

        int TapsOnVersion { get; set; }
        
        public Settings()
        {
            // A null UserInfo is treated as logged out, and every login-dependent flag below
            // follows from this check.
            Model = AccountController.UserInfo;
            IsLoggedIn = (Model != null);
            NotLoggedIn = !IsLoggedIn;
            // This is computed before the special patient profile override, so it still reflects
            // the real login state.
            IsLoggedInRxSMS = IsLoggedIn && HomeController.CompanyInfo.bRxNotifications;                        
            ContainsHipaa = !String.IsNullOrEmpty(HomeController.CompanyInfo.hipaaUrl);
            ContainsSupportNumber = !String.IsNullOrEmpty(HomeController.CompanyInfo.supportNumber);
            ContainsFeedbackEmail = !String.IsNullOrEmpty(HomeController.CompanyInfo.feedbackEmail);
            ContainsSupportNumberPrompt = !String.IsNullOrEmpty(HomeController.CompanyInfo.supportNumberPrompt);
            IsShowContactUs = ContainsSupportNumber || ContainsFeedbackEmail;
            SupportNumberPrompt = HomeController.CompanyInfo.supportNumberPrompt;

            // Both flags are forced false, so content bound to either flag is hidden, and the
            // password buttons below, which are derived from IsLoggedIn, are hidden too.
            if (TorvaNia.Configs.AppConfigs.IsSpecialPatientProfile)
            {
                IsLoggedIn = false;
                NotLoggedIn = false;
            }

            // Exactly one of change password or reset password shows for a logged-in user,
            // depending on the SynoLin configuration.
            IsShowChangePasswordButton = IsLoggedIn && TorvaNia.Configs.AppConfigs.IsSynoLin;
            IsShowResetPasswordButton = IsLoggedIn && !TorvaNia.Configs.AppConfigs.IsSynoLin;

            // The SMS row gets a height of 30 only when it applies; otherwise it collapses to 0.
            BindingHeight = IsLoggedInRxSMS ? 30 : 0;

            // Every bound property is assigned before this point, so the XAML reads final values
            // when it loads.
            BindingContext = this;
            InitializeComponent();

            TitleBar.TitleBarText = "Settings";

            // hide fingerprint login if not available            
            if (!TorvaNia.Configs.AppConfigs.IsBiometricsEnabled || TorvaNia.Configs.AppConfigs.IsSpecialPatientProfile)
            {                
                BiometricLabel.IsVisible = false;
                FingerprintView.IsVisible = false;
                BiometricDivider.IsVisible = false;
            }

            // Checkbox states are assigned after InitializeComponent because the named controls do
            // not exist before it; assigning Checked does not raise the ValueChanged handlers.
            ReceivePush.Checked = PushHandler.PushNotificationsEnabled;
            ReceiveSMS.Checked = SMSEnabled;
            EnableFingerprint.Checked = SessionSettings.UseFingerPrint;            

            // get the app build number
            TapsOnVersion = 0;
            // The tap recognizer is attached in code rather than in XAML, and the counter starts
            // at zero for each new page instance.
            TapGestureRecognizer versionTap = new TapGestureRecognizer();
            DisplayVersionLabel.GestureRecognizers.Add(versionTap);
            versionTap.Tapped += Version_Clicked;
        }

        protected override async System.Threading.Tasks.Task<bool> OnBackActionAsync()
        {
            // The lambda awaits an already-completed task only so it fits the async signature that
            // ShowActivityIndicator expects.
            await this.ShowActivityIndicator(async () =>
            {
                NavController.GoHome();
                await System.Threading.Tasks.Task.FromResult(true);
            });
            return true;
        }

        void OnPush_ValueChanged(object source, EventArgs args)
        {
            var checkbox = (TorvaNia.Base.UIControls.CheckBox)source;
            // The new checkbox value goes straight to the push setting, with no confirmation or
            // server call.
            PushHandler.PushNotificationsEnabled = checkbox.Checked;
        }

        async void OnFingerprint_ValueChanged(object source, EventArgs args)
        {
            var checkbox = (TorvaNia.Base.UIControls.CheckBox)source;
            SessionSettings.UseFingerPrint = checkbox.Checked;
            // Unchecking also clears the stored credentials, so a later fingerprint login cannot
            // reuse them.
            if (checkbox.Checked == false)
            {
                // remove credentials from keychain
                string storedUsernameKey = $"{AppText.Get("BrandName")}_rxtouch_username";
                // The key combines the localized brand name with a fixed suffix; a value is
                // removed only when a non-empty one is actually stored.
                var storedUsername = await Xamarin.Essentials.SecureStorage.GetAsync(storedUsernameKey);
                if (!String.IsNullOrEmpty(storedUsername))
                {
                    Xamarin.Essentials.SecureStorage.Remove(storedUsernameKey);
                }
                string storedPasswordKey = $"{AppText.Get("BrandName")}_rxtouch_pw";
                var storedPassword = await Xamarin.Essentials.SecureStorage.GetAsync(storedPasswordKey);
                if (!String.IsNullOrEmpty(storedPassword))
                {
                    Xamarin.Essentials.SecureStorage.Remove(storedPasswordKey);
                }

                // remove setting
                SessionSettings.UseFingerPrint = false;
            }
        }

        protected override void OnAppearing()
        {
            // Re-syncing on each appearance picks up SMS changes made elsewhere, such as after
            // InitSMSLink, because checking the box does not itself change the model.
            ReceiveSMS.Checked = SMSEnabled;
            SMSPendingLabel.IsVisible = IsPending;
            base.OnAppearing();
        }

        async void OnSMS_ValueChanged(object source, EventArgs args)
        {
            var checkbox = (TorvaNia.Base.UIControls.CheckBox)source;
            var newValue = checkbox.Checked;

            // Turning SMS on only starts the link flow here, while turning it off first asks for
            // confirmation; if the user cancels, nothing is sent.
            if (newValue)
            {
                SettingsController.InitSMSLink();
            }
            else if (await ShowDialog(AppResources.Get("Settings_SMS_Optout_Title"), AppResources.Get("Settings_SMS_Optout_Text"), AppResources.Get("Btn_Confirm"), AppResources.Get("Btn_Cancel"), TextAlignment.Center))
            {
                await ShowActivityIndicator(async () =>
                {
                    // The account's token and phone number identify which SMS link to disable.
                    var result = await SettingsController.DisableSMSLink(Model.idUserToken, Model.Phone);

                    // On error code -122 the user is logged out and the lambda returns before the
                    // SMS flags change.
                    if (result.errorCode == -122)
                    {
                        // InvalidUserToken error
                        await ShowAlertAsync("Session timed out.", "Please log back in.", null, TextAlignment.Center);
                        NavController.SwitchPage(AccountController.Logout(true), true);
                        return;
                    }

                    if (result.error)
                    {
                        throw new TorvaNia.Base.Models.UserException(AppResources.Get("Settings_SMSAlert"), result.errorMessage);
                    }
                    // A successful result can still carry a message, which is shown to the user as
                    // information.
                    if (result.success && !String.IsNullOrEmpty(result.errorMessage))
                    {
                        await ShowAlertAsync(AppResources.Get("Settings_SMSAlert"), result.errorMessage, null, TextAlignment.Center);
                    }

                    // The flags change only after both error checks pass; disabling also clears
                    // the confirmed state.
                    SMSEnabled = newValue;
                    SMSConfirmed = false;
                }, AppResources.Get("Settings_SMSAlert"), true);
            }

            // The checkbox is set from the stored SMSEnabled value, not from the tap, so a
            // cancelled or failed opt-out shows the box as checked again.
            SMSPendingLabel.IsVisible = IsPending;
            checkbox.Checked = SMSEnabled;
        }

        void Feedback_Clicked(object sender, EventArgs e)
        {
            MiscUtils.LeaveFeedbackEmail();
        }

        async void Login_Clicked(object sender, EventArgs e)
        {
            // The page to show comes from awaiting the account validation result.
            NavController.SwitchPage(await AccountController.Validate(true), false);
        }

        void SynoLin_ChangePassword_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Change_Password", "Change password clicked");
            NavController.SwitchPage(AccountController.ShowSynoLinChangePassword(true), true);
        }

        void ResetPassword_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Reset_Password", "Reset password clicked");
            NavController.SwitchPage(AccountController.ShowPasswordReset(), true);
        }

        async void Privacy_Clicked(object sender, EventArgs e)
        {
            // With no privacy URL configured the tap does nothing; otherwise the site opens only
            // after the user confirms.
            if (!String.IsNullOrEmpty(HomeController.CompanyInfo.nvcPrivacyPolicyURL))
            {
                string alertTitle = AppResources.Get("Privacy_AlertTitle");
                string alertDialogue = AppResources.Get("Privacy_AlertDialogue");
                var siteConfirmed = await ShowDialog(alertTitle, alertDialogue, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"), TextAlignment.Center);
                if (siteConfirmed)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.nvcPrivacyPolicyURL);
                }
            }
        }

        async void HIPAA_Clicked(object sender, EventArgs e)
        {
            // Follows the same confirm-then-open pattern as the privacy link, using the HIPAA URL.
            if (!String.IsNullOrEmpty(HomeController.CompanyInfo.hipaaUrl))
            {
                string alertTitle = AppResources.Get("HIPAA_AlertTitle");
                string alertDialogue = AppResources.Get("HIPAA_AlertDialogue");
                var siteConfirmed = await ShowDialog(alertTitle, alertDialogue, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"), TextAlignment.Center);
                if (siteConfirmed)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.hipaaUrl);
                }
            }
        }

        async void Terms_Clicked(object sender, EventArgs e)
		{
			// Follows the same confirm-then-open pattern, using the terms of service URL.
			if (!String.IsNullOrEmpty(HomeController.CompanyInfo.nvcTermsOfServiceURL))
			{
				string alertTitle = AppResources.Get("AccountTOS_AlertTitle");
				string alertDialogue = AppResources.Get("AccountTOS_AlertDialogue");
				var siteConfirmed = await ShowDialog(alertTitle, alertDialogue, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"), TextAlignment.Center);
				if (siteConfirmed)
				{
					NavController.OpenURL(HomeController.CompanyInfo.nvcTermsOfServiceURL);
				}
			}
		}

        void CallSupport_Clicked(object sender, EventArgs e)
        {
            MiscUtils.MakeFeedbackPhoneCall();
        }

        async void Version_Clicked(object sender, EventArgs e)
        {
            // We make it easy to get to the build number, so that testers can report that easily.                       
            TapsOnVersion++;

            // Taps 1 to 4 do nothing, taps 5 to 9 show the version with the tap count, and from
            // tap 10 on every tap runs a crash test, because the counter is only reset in the
            // constructor.
            if (TapsOnVersion < 5)
            {
                return;
            }
            else if (TapsOnVersion < 10)
            {
                // A new AppText instance supplies the display version string.
                AppText appContent = new AppText();
                DisplayVersionLabel.Text = $"{appContent.DisplayVersion}, Taps: {TapsOnVersion}";
                return;
            }

            // launch the crash random so you can see what would happen
            var rand = new Random();
            // Next(4) returns 0 to 3; 1 picks the Crashlytics crash, 2 the unhandled exception,
            // and 0 or 3 the division by zero.
            int randNumber = rand.Next(4);
            if (randNumber == 1)
            {
                await ShowAlert("Crash Test", "Test 1: Crashlytics built-in crash test", "Let's crash", TextAlignment.Center);
                Crashlytics.Crashlytics.Instance.Crash();
            }
            else if (randNumber == 2)
            {
                await ShowAlert("Crash Test", "Test 2: throw an unhandled exception", "Let's crash", TextAlignment.Center);
                throw new Exception("This is a test crash");
            }
            else
            {
                await ShowAlert("Crash Test", "Test 3: Divide by zero", "Let's crash", TextAlignment.Center);
                // The zero is held in a variable so the division runs at run time and raises a
                // DivideByZeroException.
                int zero = 0;
                int crash = 1 / zero;
            }
        }
    }
}

#region Imports

using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;

#endregion

namespace TorvaNia.Base.Views
{
	/// <summary>
	/// Setup SMS.
	/// </summary>
	[XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SettingsSMSLink : BasePage
    {
		#region Fields and Properties

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public UserAccount Model { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the SMS is enabled.
        /// </summary>
        /// <value><c>true</c> if SMS is enabled; otherwise, <c>false</c>.</value>
        public bool SMSEnabled
        {
            get
            {
                // A missing Model, Settings dictionary or key all read as disabled rather than
                // failing.
                if (Model == null || Model.Settings == null || !Model.Settings.ContainsKey("smsenabled"))
                    return false;
                return SafeConvert.ToBool(Model.Settings["smsenabled"]);
            }
            set
            {
                // With no Model or Settings there is nowhere to store the flag, so the assignment
                // is silently dropped.
                if (Model == null || Model.Settings == null)
                    return;
                
                // Stored as 1 or 0 instead of a bool, matching what the getter reads back through
                // SafeConvert.ToBool.
                Model.Settings["smsenabled"] = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the SMS is confirmed.
        /// </summary>
        /// <value><c>true</c> if SMS is confirmed; otherwise, <c>false</c>.</value>
        public bool SMSConfirmed
        {
            get
            {
                // Same fallback as SMSEnabled: anything missing reads as not confirmed.
                if (Model == null || Model.Settings == null || !Model.Settings.ContainsKey("smsconfirmed"))
                    return false;
                return SafeConvert.ToBool(Model.Settings["smsconfirmed"]);
            }
            set
            {
                if (Model == null || Model.Settings == null)
                    return;
                
                Model.Settings["smsconfirmed"] = value ? 1 : 0;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsSMSLink"/> class.
        /// </summary>
        public SettingsSMSLink()
        {
            //gets the model
            Model = AccountController.UserInfo;
            // Set before InitializeComponent so bindings in the XAML resolve against this page
            // from the start.
            BindingContext = this;

            InitializeComponent ();

            TitleBar.TitleBarText = "SMS";
        }

        #endregion

        #region Custom Event Handlers

        /// <summary>
        /// Ons the back button action async.  This is a totally custom way out.
        /// </summary>
        protected override async System.Threading.Tasks.Task<bool> OnBackActionAsync()
        {
            //activity indicator shows here and is found in BasePage
            await ShowActivityIndicator(async () => 
            {
                await SettingsController.BackBtnClicked(SettingsPages.SMSLink);
            });

            // Returning true reports the back action as handled, so default back navigation does
            // not also run.
            return true;
        }

        /// <summary>
        /// Raises the continue clicked event.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="args">Event Arguments.</param>
        private async void OnContinue_Clicked(object source, EventArgs args)
        {
            //activity indicator shows here and is found in BasePage
            await ShowActivityIndicator(async () => 
            {
                // validate form inputs
                string missingItems = GetMissingItems();
                // GetMissingItems always starts from the "Label_MissingRequiredInformation" text
                // and only appends lines, so an unchanged length means nothing was missing.
                if (missingItems.Length == AppResources.Get("Label_MissingRequiredInformation").Length)
                {
                    // The cleaned number is both validated and sent, so the server receives the
                    // same form that passed validation.
                    string phoneCleaned = Validator.Instance.PhoneNumber.Clean(SMSPhoneTextBox.Text);
                    // Validate Phone Number format
                    if (!Validator.Instance.PhoneNumber.IsValid(phoneCleaned))
                    {
                        await ShowAlertAsync(AppResources.Get("Settings_SMSAlert"), AppResources.Get("Label_InvalidPhone"));
                        return;
                    }
                    // Send SMS to request link
                    var response = await SettingsController.SetupSMSLink(Model.idUserToken, phoneCleaned);
                    // Error code -122 means the user's token has timed out; this is checked before
                    // the generic error flag so an expired session logs the user out instead of
                    // raising an error.
                    if (response.errorCode == -122)
                    {
                        //The user's token has timed out, to report an error
                        await ShowAlertAsync("Session timed out.", "Please log back in.");
                        // Navigation here leaves the page, so the return stops the flags below
                        // from being written to the logged-out model.
                        NavController.SwitchPage(AccountController.Logout());
                        return;
                    }
                    else if (response.error)
                    {
                        // Thrown inside ShowActivityIndicator, which receives the SMS alert title;
                        // the page does not catch it itself.
                        throw new UserException(AppResources.Get("Settings_SMSAlert"), response.errorMessage);
                    }
                    else if (response.success && !string.IsNullOrEmpty(response.errorMessage))
                    {
                        // A successful response may still carry a message for the user; it is
                        // shown, then the flow continues to settings.
                        await ShowAlertAsync(AppResources.Get("Settings_SMSAlert"), response.errorMessage, null, TextAlignment.Center);
                    }
                    // Continue to settings
                    SMSEnabled = true;
                    SMSConfirmed = false;
                    NavController.SwitchPage(new Settings());
                }
                else 
                {
                    await ShowAlertAsync(AppResources.Get("Settings_SMSAlert"), missingItems);
                }
            }, AppResources.Get("Settings_SMSAlert"));
        }

        /// <summary>
        /// Raises the cancel clicked event.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="args">Event Arguments.</param>
        private async void OnCancel_Clicked(object source, EventArgs args)
        {
            // Cancel runs the same controller step as back, without the activity indicator.
            await SettingsController.BackBtnClicked(SettingsPages.SMSLink);
        }

		/// <summary>
		/// Raises TOS clicked
		/// </summary>
		private async void ViewTerms_Clicked(object sender, EventArgs e)
		{
			// With no terms URL configured the button does nothing and no dialog is shown.
			if (!string.IsNullOrEmpty(HomeController.CompanyInfo.nvcTermsOfServiceURL))
			{
				string alertTitle = AppResources.Get("AccountTOS_AlertTitle");
				string alert_body = AppResources.Get("AccountTOS_AlertDialogue");

				var response = await ShowDialog(alertTitle, alert_body, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
				// The URL opens only when the user answers yes in the dialog.
				if (response)
				{
					NavController.OpenURL(HomeController.CompanyInfo.nvcTermsOfServiceURL);
				}
			}
		}

		/// <summary>
		/// Raises Privacy clicked
		/// </summary>
		private async void ViewPrivacy_Clicked(object sender, EventArgs e)
		{
			// With no privacy policy URL configured the button does nothing.
			if (!string.IsNullOrEmpty(HomeController.CompanyInfo.nvcPrivacyPolicyURL))
			{
				string alertTitle = AppResources.Get("Privacy_AlertTitle");
                string alert_body = AppResources.Get("Privacy_AlertDialogue");

				var response = await ShowDialog(alertTitle, alert_body, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
				if (response)
				{
					NavController.OpenURL(HomeController.CompanyInfo.nvcPrivacyPolicyURL);
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Gets the missing items.
		/// </summary>
		/// <returns>The missing items.</returns>
		private string GetMissingItems()
        {
            //Gather all the missing items
            var missingItems = AppResources.Get("Label_MissingRequiredInformation");

            // Only emptiness is checked here; format checking happens after cleaning in
            // OnContinue_Clicked.
            if (string.IsNullOrEmpty(SMSPhoneTextBox.Text))
                missingItems += string.Format("\n - {0}", SMSPhoneTextBox.LabelText);

            return missingItems;
        }

		#endregion
	}
}

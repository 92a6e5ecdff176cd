/*
 * Collects an email address, rejects it when empty or when the shared email validator fails, then
 * submits a username recovery request and confirms it with an alert. Send, Cancel and the back
 * action all end by asking AccountController.Validate(false) for the next page and switching to
 * it. Only Send passes true to SwitchPage. Each action runs inside ShowActivityIndicator.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.i18n;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SynoLinRecoverUsername : BasePage {
		/// <summary>
		/// Fixed width of 90, readable through bindings because the page is its own binding
		/// context.
		/// </summary>
		public double LabelWidth { get { return 90; } }

		// Constructors
		public SynoLinRecoverUsername () {
			this.Content.BindingContext = this;
			InitializeComponent ();
			TitleBar.TitleBarText = AppResources.Get("SynoLin_RecoverUsername_Title");
		}

		// Send Button Touched
		async void Send_Clicked(object sender, EventArgs e) {
			await ShowActivityIndicator(async () => {
				//Validate input first.
				if(string.IsNullOrEmpty(Email.Text)) {
					await ShowAlertAsync(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), AppResources.Get("RecoverPassword_NoInfo"));
					return;
				}
				// Runs only after the empty check, so blank input gets the no-info message rather
				// than the invalid-email one.
				if(!Validator.Instance.Email.IsValid(Email.Text)) {
					await ShowAlertAsync(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), AppResources.Get("Label_InvalidEmail"));
					return;
				}
				//Send recovery request
				await AccountController.SubmitSynoLinRecoverUsername(Email.Text);
				await ShowAlertAsync(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), AppResources.Get("SynoLin_RecoverUsername_Success"));

				//Redirect
				var nextPage = await AccountController.Validate(false);
				NavController.SwitchPage(nextPage, true);
			}, AppResources.Get("SynoLin_RecoverUsername_AlertTitle"));
		}

		// Cancel Button Touched
		async void Cancel_Clicked(object sender, EventArgs e) {
			await ShowActivityIndicator(async () => {
				var nextPage = await AccountController.Validate(false);
				NavController.SwitchPage(nextPage);
			});
		}

		// Back action
		protected override async Task<bool> OnBackActionAsync() {
			await ShowActivityIndicator(async () => {
				var nextPage = await AccountController.Validate(false);
				NavController.SwitchPage(nextPage);
			});

			return true;
		}
	}
}

/*
 * Shows the page that follows account creation, with properties its XAML reads and buttons that
 * navigate onward; the profile button and the back action both switch to the page returned by
 * AccountController.Validate while an activity indicator runs.
 */
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Text = TorvaNia.Base.i18n;

namespace TorvaNia.Base.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class CreateAccountResult : BasePage
  {
    /// <summary>
    /// False when Features limits each account to one patient, so the add-patient option is hidden.
    /// </summary>
    public bool IsShowAddPatient { get { return !Features.IsOnePatientPerAccount; } }
    /// <summary>
    /// In single-patient mode the button offers prescriptions instead of the patient list.
    /// </summary>
    public string ProfileBtnLabel { get { return Features.IsOnePatientPerAccount ? Text.AppResources.Get("AccountResult_ViewPrescriptionsBtn") : Text.AppResources.Get("AccountResult_ViewPatientsBtn"); } }

    public CreateAccountResult()
    {
      Content.BindingContext = this;
      InitializeComponent();

      TitleBar.TitleBarText = Text.AppResources.Get("CreateAccount_Title");
    }

    async void ViewProfile_Clicked(object sender, EventArgs e)
    {
      await ShowActivityIndicator(async () =>
      {
        NavController.SwitchPage(await AccountController.Validate(), true);
      });
    }

    void AddPatient_Clicked(object sender, EventArgs e)
    {
      NavController.SwitchPage(AccountController.ShowAddPatient(), true);
    }

    protected override async Task<bool> OnBackActionAsync()
    {
      await ShowActivityIndicator(async () =>
      {
        // Goes to the same page as the profile button, but passes false instead of true as the
        // second SwitchPage argument.
        NavController.SwitchPage(await AccountController.Validate(), false);
      });
      return true;
    }

  }
}

/*
 * A page that collects patient details into an AddPatientModel held in Data. The store button
 * passes that same Data instance to store search as the ProcessModel of a Patient-process locator
 * model. Add runs its checks in a fixed order: required info, selected store, Rx number, then
 * birth date text. The first failing check shows an alert and stops. Once all pass, it stores the
 * parsed birth date, adds the patient and switches to the page that account validation returns.
 * Cancel and the back action skip the add and go straight to that validated page.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;

using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
    public partial class AddPatient : BasePage
    {
        #region Properties

        public Models.AddPatientModel Data { get; set; }

        public double LabelWidth { get { return 100; } }

        public Command StoreClicked { get; set; }

        #endregion

        #region Initializers

        public AddPatient(Models.AddPatientModel model)
        {
            Data = model;

            StoreClicked = new Command(HandleStoreClicked);
            Content.BindingContext = this;

            InitializeComponent();

            TitleBar.TitleBarText = AppResources.Get("AddPatient_Title");

            // A DOB equal to DateTime.MinValue is treated as unset, so the field starts blank
            // instead of showing the minimum date.
            if(Data.DOB == DateTime.MinValue)
            {
                DOB.Text = string.Empty;
            }
        }

        #endregion

        #region Events

        private void HandleStoreClicked(object sender)
        {
            Models.StoreLocatorModel model = new Models.StoreLocatorModel();
            model.Process = Models.MainProcesses.Patient;
            model.ProcessModel = Data;

            NavController.SwitchPage(StoreLocatorController.ShowStoreSearch(model));
        }

        private async void Add_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                if(!Data.HasRequiredInfo())
                {
                    await ShowAlertAsync(AppResources.Get("AddPatient_AlertTitle"), AppResources.Get("AddPatient_NoInfo"));
                    return;
                }

                if (Data.SelectedStore == null)
                {
                    await ShowAlertAsync(AppResources.Get("AddPatient_AlertTitle"), AppResources.Get("AddPatient_NoStore"));
                    return;
                }

                if (!Validator.Instance.RxNumber.IsValid(Data.RxNumber))
                {
                    await ShowAlertAsync(AppResources.Get("AddPatient_AlertTitle"), AppResources.Get("Label_InvalidRxNumber"));
                    return;
                }

                // The typed text is checked here, not Data.DOB, so the date entered on screen is
                // what gets validated.
                if(!Validator.Instance.Date.IsValidDateOfBirth(DOB.Text))
                {
                    await ShowAlertAsync(AppResources.Get("AddPatient_AlertTitle"), AppResources.Get("Label_InvalidBirthdate"));
                    return;
                }

                // Data.DOB is overwritten only after the text has passed validation.
                Data.DOB = SafeConvert.ToDateTime(DOB.Text);

                await AccountController.AddPatient(Data);

                NavController.SwitchPage(await AccountController.Validate(false));

            }, AppResources.Get("CreateAccount_AlertTitle"));
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Unlike Add, this passes false as SwitchPage's second argument.
                NavController.SwitchPage(await AccountController.Validate(false), false);

            });
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(false), false);

            });

            // Returns true whatever the outcome of the page switch inside the indicator.
            return true;
        }

        #endregion
    }
}

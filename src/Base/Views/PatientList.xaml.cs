/*
 * Shows the patients linked to an account and routes each tap: an activated patient opens their
 * prescriptions, any other goes through a PIN dialog that can submit a PIN or ask for one to be
 * sent. PatientAccounts holds the data and PatientViews, the collection bound to the ListView, is
 * rebuilt from it on every appearance and after each validation or removal that succeeds. Awaited
 * AccountController calls run inside ShowActivityIndicator, and page changes go through
 * NavController.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.ViewModels;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientList : BasePage
    {
        /// <summary>
        /// The caller's list is stored by reference, so the reordering in the constructor and
        /// removals in DeletePatient also change the list the caller passed in.
        /// </summary>
        readonly List<AccountPatient> PatientAccounts;
        ObservableCollection<PatientViewModel> PatientViews;

        public PatientList(List<AccountPatient> patients)
        {
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("Account_PatientList");
            PatientAccounts = patients;

            // move the account owner to the front of the list
            if (!Configs.AppConfigs.IsSynoLin)
            {
                // Throws if no patient has matching user and patient tokens, so unless IsSynoLin
                // is set the list must contain the owner.
                var accOwner = PatientAccounts.First(a => a.idUserToken == a.idPatientToken);
                // Remove then Insert puts the owner first, e.g. [A, Owner, B] becomes [Owner, A,
                // B].
                PatientAccounts.Remove(accOwner);
                PatientAccounts.Insert(0, accOwner);
            }

            PatientViews = new ObservableCollection<PatientViewModel>();
            // The same collection instance stays bound for the page's lifetime;
            // InitPatientListView clears and refills it rather than replacing it, so the binding
            // never has to be reset.
            PatientListView.ItemsSource = PatientViews;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // call it here, since the notification will triggers the reload of the page
            InitPatientListView();
        }

        void InitPatientListView()
        {
            PatientViews.Clear();
            if (PatientAccounts.Count == 0)
            {
                // With no patients, one view model built from nulls is added, so the list always
                // shows at least one row and that row has no click or delete callbacks.
                PatientViews.Add(new PatientViewModel(null, null, null));
            }
            else
            {
                foreach (var acc in PatientAccounts)
                {
                    PatientViews.Add(new PatientViewModel(acc, PatientClicked, DeletePatient));
                }
            }
        }

        async void PatientClicked(AccountPatient patient)
        {
            // Activation decides the path: prescriptions for activated patients, the PIN dialog
            // for the rest.
            if (patient.iActivated)
            {
                await ShowActivityIndicator(async () =>
                {
                    NavController.SwitchPage(await AccountController.ShowPrescriptions(patient), true, 1);
                }, null, false);
            }
            else
            {
                ValidatePatient(patient);
            }
        }

        async void ValidatePatient(AccountPatient patient)
        {
            // A fresh object with an empty PIN is made on every call, so reopening the dialog
            // starts blank; its tokens identify the patient to the server for both validating and
            // resending.
            var pin = new ValidateInfo
            {
                idUserToken = patient.idUserToken,
                idPatientToken = patient.idPatientToken,
                vcPIN = string.Empty
            };

            var pinView = new PINEntryView { BindingContext = pin };
            // The entry's PIN property is bound to vcPIN of the object above, which is the value
            // checked and sent below.
            pinView.SetBinding(PINEntryView.PINProperty, "vcPIN");

            var ret = await ShowDialogWithThirdButton(
                AppResources.Get("Account_EnterPIN"), pinView,
                AppResources.Get("Account_SendPIN"), AppResources.Get("Btn_Submit"), AppResources.Get("Btn_Cancel")
            );
            // Per the case comments, 1 is submit and 3 is a PIN request; any other result, such as
            // cancel, falls through and does nothing.
            switch (ret)
            {
                case 1: // submit
                    await ShowActivityIndicator(async () =>
                    {
                        // validate the string first
                        if (!AccountController.IsValidPIN(pin.vcPIN))
                        {
                            await ShowAlertAsync(AppResources.Get("Account_InvalidPIN"), AppResources.Get("Account_EnterPIN"));
                            // After an invalid PIN the patient is still not activated, so this
                            // reopens the PIN dialog through ValidatePatient.
                            PatientClicked(patient);
                            return;
                        }

                        // validate on the server
                        var result = await AccountController.ValidatePatientPIN(pin);
                        if (result.error)
                        {
                            // The server's errorMessage is preferred, then message, then the
                            // localized fallback when both are empty.
                            var err = !string.IsNullOrEmpty(result.errorMessage) ? result.errorMessage : result.message;
                            if (string.IsNullOrEmpty(err)) err = AppResources.Get("Account_ValidateFail");
                            await ShowAlertAsync(AppResources.Get("Account_ValidateFailTitle"), err);
                            return;
                        }

                        // success ... update status
                        patient.iActivated = true;
                        await ShowAlertAsync(
                            AppResources.Get("Account_ValidateSuccessTitle"),
                            AppResources.Get("Account_ValidateSuccess")
                        );
                        InitPatientListView();
                        await ShowActivityIndicator(async () =>
                        {
                            NavController.SwitchPage(await AccountController.ShowPrescriptions(patient), true, 1);
                        }, null, false);
                    }, null, true);
                    break;
                case 3: // request PIN
                    await ShowActivityIndicator(async () =>
                    {
                        // The phone suffix is added only when a non-blank number is on file;
                        // otherwise the message ends after "pharmacy".
                        var primaryPhone = !string.IsNullOrWhiteSpace(patient.primaryPhone) ? $", ending in: {patient.primaryPhone}" : string.Empty;
                        var msg = $"The PIN will be sent to the phone number on file with the pharmacy{primaryPhone}. To change the phone number on file, please visit your pharmacy.";
                        var confirm_send = await ShowDialog(AppResources.Get("Account_SendPIN"), msg, "Send", "Cancel");
                        if (confirm_send)
                        {
                            // resend auth PIN
                            var err = await AccountController.SendAuthenticationPIN(pin);
                            // A null or empty string from SendAuthenticationPIN counts as success
                            // and shows nothing.
                            if (!string.IsNullOrEmpty(err))
                            {
                                await ShowAlertAsync(AppResources.Get("Account_SendPIN"), err);
                            }
                        }
                    }, null, true);
                    break;
            }
        }

        async void DeletePatient(AccountPatient patient)
        {
            // Matching tokens mark the account owner, who cannot be removed.
            if (patient.idUserToken == patient.idPatientToken)
            {
                await ShowAlert(
                    AppResources.Get("RemovePatient_CannotRemoveTitle"), 
                    AppResources.Get("RemovePatient_CannotRemove")
                );
                return;
            }

            var confirmed = await ShowDialog(
                AppResources.Get("RemovePatient_ConfirmTitle"), 
                AppResources.Get("RemovePatient_ConfirmMsg")
            );
            if (confirmed)
            {
                await ShowActivityIndicator(async () =>
                {
                    var err = await AccountController.RemovePatient(patient);
                    if (!string.IsNullOrEmpty(err))
                    {
                        await ShowAlertAsync(AppResources.Get("Label_ErrorTitle"), err);
                    }
                    else
                    {
                        // The patient leaves the local list only after the server reports no
                        // error, so a failed removal keeps the row.
                        PatientAccounts.Remove(patient);
                        InitPatientListView();
                    }
                }, null, true);
            }
        }

        void AddPatient_Clicked(Object sender, EventArgs e)
        {
            NavController.SwitchPage(AccountController.ShowAddPatient(null), true, 1);
        }

        void Logout_Clicked(Object sender, EventArgs e)
        {
            AccountController.ClearUser(false);
            NavController.GoHome();
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            // show loading indicator, else it will be too jarring to push the page to the background
            if (!IsActivityIndicatorActive())
                await ShowActivityIndicator(async () =>
                {
                    NavController.GoHome();
                    // The lambda must be async to fit ShowActivityIndicator, and this completed
                    // task gives it something to await.
                    await Task.FromResult(true);
                }, null, false);
            return true;
        }
    }
}

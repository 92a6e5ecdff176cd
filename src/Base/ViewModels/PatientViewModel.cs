/*
 * Presents one patient account row in a list: display name, label style, validation flags, and tap
 * and delete commands that pass the patient to caller-supplied handlers. A null patient produces a
 * placeholder row with the no-patients text and no commands.
 */
using System;
using System.Windows.Input;
using TorvaNia.RxWebApi;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using TorvaNia.Configs;

namespace TorvaNia.Base.ViewModels
{
    public class PatientViewModel : Bindable
    {
        AccountPatient Patient;

        public string Name
        {
            get => Get<string>();
            set => Set(value);
        }

        public Style NameLabelStyle
        {
            get => Get<Style>();
            set => Set(value);
        }

        public bool HasPatient
        {
            get => Get<bool>();
            set => Set(value);
        }

        public bool Validated
        {
            get => Get<bool>();
            set => Set(value);
        }

        public bool NotValidated
        {
            get => Get<bool>();
            set => Set(value);
        }

        public ICommand OnTapped
        {
            get => Get<ICommand>();
            set => Set(value);
        }

        public ICommand OnDelete
        {
            get => Get<ICommand>();
            set => Set(value);
        }



        public PatientViewModel(AccountPatient patient = null, Action<AccountPatient> handleTapped = null, Action<AccountPatient> handleDeleted = null)
        {
            Patient = patient;
            if (Patient != null)
                Patient.iActivated = Patient.iActivated || AppConfigs.RequireNewPatientValidation == false;

            if (Patient == null)
            {
                Name = AppResources.Get("Account_NoPatients");
                NameLabelStyle = (Xamarin.Forms.Style)Application.Current.Resources["BaseLabel"];

                // All three flags are set false explicitly, and OnTapped and OnDelete stay null
                // for the placeholder.
                HasPatient = Validated = NotValidated = false;
                return;
            }

            // Name is the first name, a space, then the last name.
            Name = string.Format("{0} {1}", Patient.vcFirstName, Patient.vcLastName);
            NameLabelStyle = (Xamarin.Forms.Style)Application.Current.Resources["PatientListLabelStyle"];

            Validated = Patient.iActivated;
            // NotValidated mirrors Validated inverted, so the view can bind either state directly.
            NotValidated = !Validated;
            HasPatient = true;

            // Both commands call the handlers captured from the constructor with this row's
            // patient.
            OnTapped = new Command(() => {
                handleTapped(Patient);
                });

            OnDelete = new Command(() => {
                handleDeleted(Patient);
            });
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

    }
}

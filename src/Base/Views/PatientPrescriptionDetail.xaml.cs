/*
 * Shows one prescription's details: the page binds to itself, and its read-only properties format
 * fields of the prescription record for display. The store and doctor section flags are computed
 * from the formatted text properties. A shared session timer is reset when the page appears and at
 * most about once a second while scrolling. It is stopped when the page disappears other than
 * through the back action, and before dialing the pharmacy or the prescriber.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.UIControls;
using TorvaNia.RxWebApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientPrescriptionDetail : BasePage
    {
        /// <summary>
        /// Set only by OnBackActionAsync, so that OnDisappearing leaves the timer running when the
        /// page is popped back and stops it for any other disappearance.
        /// </summary>
        bool _backwardsClicked = false;
        /// <summary>
        /// Throttle flag for scroll handling: true while a timer reset is in its one-second window.
        /// </summary>
        private bool _resetTimerCalled = false;

        private PatientProfile Prescription { get; set; }

        private AccountPatient Patient { get; set; }

        private PatientSessionTimer PatientSessionTimer { get; set; }

        public PatientPrescriptionDetail(PatientProfile prescription, AccountPatient patient, PatientSessionTimer timer)
        {
            this.Prescription = prescription;
            this.Patient = patient;
            this.Content.BindingContext = this;

            this.PatientSessionTimer = timer;

            this._backwardsClicked = false;
            this._resetTimerCalled = false;

            InitializeComponent ();

            // Prescription must be non-null here, since the title reads its drug name.
            this.TitleBar.TitleBarText = this.Prescription.drugName;
        }

        public string PrescriptionStatus
        {
            get
            {
                // Status flags are checked in order, so refillable wins over ready for pickup,
                // which wins over in progress; for example isRefillable 1 and isReadyAndWaiting 1
                // gives the ready-refill text, and all three at 0 gives the filled text.
                if (Prescription.isRefillable ==1)
                {
                    return TorvaNia.Base.i18n.AppResources.Get("PrescriptionDetail_ReadyRefill");
                }

                // Ready Pick up
                if (Prescription.isReadyAndWaiting == 1)
                {
                    return TorvaNia.Base.i18n.AppResources.Get("PrescriptionDetail_ReadyPickup");
                }

                if (Prescription.isInProgress == 1)
                {
                    return TorvaNia.Base.i18n.AppResources.Get("PrescriptionDetail_InProgress");
                }

                return TorvaNia.Base.i18n.AppResources.Get("PrescriptionDetail_Filled");
            }
        }

        public bool IsAutofill
        {
            get
            {
                // Any nonzero value counts as autofill, not just 1.
                return Prescription.isAutofill != 0;
            }
        }

        public bool IsShowCallPrescriberButton
        {
            get
            {
                return !string.IsNullOrEmpty(this.Prescription.prescriberPhone);
            }
        }

        public string InstructionsText
        {
            get
            {
                return Prescription.sigText;
            }
        }

        public string RxText
        {
            get
            {
                // Leading and trailing spaces of the Rx number are removed for display.
                return Prescription.rxNum.Trim();
            }
        }

        public bool IsShowPatientPay
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.Prescription.patientPay);
            }
        }

        public string PatientPayText
        {
            get
            {
                // The text is converted through SafeConvert.ToFloat and shown with the current
                // culture's currency format, so 12.5 under en-US shows as $12.50.
                return SafeConvert.ToFloat(this.Prescription.patientPay).ToString("c");
            }
        }

        public string RefillText
        {
            get
            {
                return this.Prescription.refillsRemaining.ToString();
            }
        }

        public string SoldText
        {
            get
            {
                // A missing date or DateTime.MinValue both mean no sale and show as blank;
                // otherwise the short date pattern of the current culture is used.
                if (this.Prescription.lastSold == null || this.Prescription.lastSold == DateTime.MinValue)
                    return "";

                return this.Prescription.lastSold?.ToString("d");
            }
        }

        public string ExpiresText
        {
            get
            {
                return this.Prescription.expires.ToString("d");
            }
        }

        public string StorePhoneText
        {
            get
            {
                return SafeConvert.FormatPhoneNumber(Prescription.vcPharmacyPhone);
            }
        }

        public string StoreAddressText
        {
            get
            {
                var address = string.Empty;
                var cityStateZip = SafeConvert.FormatCityStateZip(
                    Prescription.nvcCity, Prescription.nvcState, Prescription.vcZip);

                if (!string.IsNullOrEmpty(Prescription.nvcAddress1))
                {
                    address = Prescription.nvcAddress1.Trim();
                }

                if (!string.IsNullOrEmpty(Prescription.nvcAddress2))
                {
                    if (!string.IsNullOrEmpty(address))
                    {
                        address = $"{address} {Prescription.nvcAddress2.Trim()}";
                    }
                    else
                    {
                        address = Prescription.nvcAddress2.Trim();
                    }
                }

                if (!string.IsNullOrEmpty(cityStateZip))
                {
                    if (!string.IsNullOrEmpty(address))
                    {
                        address = $"{address}\n{cityStateZip}";
                    }
                    else
                    {
                        address = cityStateZip;
                    }
                }

                return address;
            }
        }

        public string DoctorNameText
        {
            get
            {
                // The result always holds at least the separating space, which
                // IsShowDoctorSection's whitespace check treats as blank when both names are
                // empty.
                return Prescription.prescriberFirstName + " " + Prescription.prescriberLastName;
            }
        }

        public string DoctorPhoneText
        {
            get
            {
                return SafeConvert.FormatPhoneNumber(Prescription.prescriberPhone);
            }
        }

        public string DoctorAddressText
        {
            get
            {
                return SafeConvert.FormatCityStateZip(
                    Prescription.prescriberCity,
                    Prescription.prescriberState,
                    Prescription.prescriberZip);
            }
        }

        public bool IsShowStoreSection
        {
            get
            {
                // Both text getters run again on each read, so the flag follows the current record
                // values.
                return !string.IsNullOrWhiteSpace(this.StorePhoneText) ||
                    !string.IsNullOrWhiteSpace(this.StoreAddressText);
            }
        }

        public bool IsShowDoctorSection
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.DoctorNameText) ||
                    !string.IsNullOrWhiteSpace(this.DoctorPhoneText) ||
                    !string.IsNullOrWhiteSpace(this.DoctorAddressText);
            }
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, including the return from the phone dialer after the timer
            // was stopped.
            PatientSessionTimer.ResetTimer();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (!this._backwardsClicked)
            {
                PatientSessionTimer.StopTimer();
            }

            base.OnDisappearing();
        }

        protected override Task<bool> OnBackActionAsync()
        {
            // Set before popping so the disappearance that follows does not stop the timer.
            _backwardsClicked = true;

            TorvaNia.Base.Controllers.NavController.PopPage();

            return Task.FromResult(true);
        }

        protected override void OnMainContentScroll(object sender, ScrolledEventArgs e)
        {
            // Only the first scroll event in a window resets the timer; the reset and the
            // one-second sleep run on a background task, and events that arrive before the flag
            // clears are ignored.
            if (!_resetTimerCalled)
            {
                _resetTimerCalled = true;
                Task.Run(() =>
                {
                    this.PatientSessionTimer.ResetTimer();

                    Thread.Sleep(1000);

                    _resetTimerCalled = false;
                });
            }
        }

        void CallStore_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped before handing off to the dialer, and OnAppearing resets it
                // when the page shows again; failures from building the tel: Uri or opening it are
                // logged, not rethrown.
                this.PatientSessionTimer.StopTimer();

                Device.OpenUri(new Uri("tel:" + Prescription.vcPharmacyPhone));
            }
            catch (Exception exp)
            {
                Analytics.LogException(exp, null);
            }
        }

        void CallPrescriber_Clicked(object sender, EventArgs e)
        {
            // The same check as IsShowCallPrescriberButton, so an empty prescriber phone makes the
            // tap do nothing.
            if (!string.IsNullOrEmpty(Prescription.prescriberPhone))
            {
                try
                {
                    this.PatientSessionTimer.StopTimer();

                    Device.OpenUri(new Uri("tel:" + Prescription.prescriberPhone));
                }
                catch (Exception exp)
                {
                    Analytics.LogException(exp, null);
                }
            }
        }
    }
}

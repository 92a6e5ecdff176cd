/*
 * Displays one prescription-history entry as a XAML-defined view that holds its Prescription in a
 * bindable property. Both constructors, and each change raised for that property, rebuild a
 * screen-reader label. The label comes from seven PrescriptionHistoryConverter results placed into
 * a localized format string, and the view is then marked as an accessibility element.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter;
using TorvaNia.Base.i18n;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.UIControls
{
    public partial class PrescriptionHistoryItem : ContentView
    {

        /// <summary>
        /// The Rx property.
        /// </summary>
        public static BindableProperty PrescriptionProperty =
            BindableProperty.Create (nameof(Prescription), typeof(PatientProfileHistory),
                typeof(PrescriptionHistoryItem), new PatientProfileHistory (),
                propertyChanged: (bindable, oldValue, newValue) => ((PrescriptionHistoryItem)bindable).SetupAccessibility ());

        /// <summary>
        /// This view itself, as x:Name="this" would declare it; set by InitializeComponent.
        /// </summary>
        private PrescriptionHistoryItem @this;

        public PrescriptionHistoryItem ()
        {
            InitializeComponent ();
            SetupAccessibility();
        }

        /// <summary>
        /// Assigning Prescription below can already run SetupAccessibility through the
        /// property-changed callback. The explicit call afterwards makes sure the label is built
        /// even when no change is raised.
        /// </summary>
        public PrescriptionHistoryItem(PatientProfileHistory prescription)
        {
            InitializeComponent ();
            Prescription = prescription;
            SetupAccessibility();
        }

        /// <summary>
        /// Builds the screen-reader name from what Prescription holds; it runs again whenever the
        /// bindable property changes, so a binding that sets Prescription after construction
        /// updates the description.
        /// </summary>
        private void SetupAccessibility()
        {
            var name = PrescriptionHistoryConverter.ConvertName (Prescription);
            var status = PrescriptionHistoryConverter.ConvertStatus (Prescription);
            var rx = PrescriptionHistoryConverter.ConvertRx (Prescription);
            var autofill = PrescriptionHistoryConverter.ConvertAutofill (Prescription);
            var qty = PrescriptionHistoryConverter.ConvertQuantity (Prescription);
            var sold = PrescriptionHistoryConverter.ConvertSold (Prescription, true);
            var patientPaid = PrescriptionHistoryConverter.ConvertPatientPay (Prescription);
            // The localized format receives the seven values in this fixed order (name, status,
            // rx, autofill, qty, sold, patientPaid), so its placeholders must be numbered to
            // match.
            var accessibilityText = string.Format (AppText.Get ("Accessibility_Prescription_History_Item_Format"), name, status, rx, autofill, qty, sold, patientPaid);

            this.SetValue (AutomationProperties.NameProperty, accessibilityText);
            this.SetValue (AutomationProperties.IsInAccessibleTreeProperty, true);
        }

        /// <summary>
        /// Until a value is assigned, this returns the PatientProfileHistory instance supplied as
        /// the bindable property's default.
        /// </summary>
        public PatientProfileHistory Prescription
        {
            get { return (PatientProfileHistory)GetValue (PrescriptionProperty); }
            set { SetValue (PrescriptionProperty, value); }
        }

    }
}

using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls.PrescriptionItemConverter;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
	/// <summary>
	///     The PrescriptionItem as a ContentView control for presenting prescription as Card UIStyle
	/// </summary>
	public partial class PrescriptionItem
	{
		/// <summary>
		///     The click command property
		/// </summary>
		public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create("ClickCommand", typeof(Command), typeof(PrescriptionItem));

		/// <summary>
		///     The prescription property
		/// </summary>
		public static BindableProperty PrescriptionProperty = BindableProperty.Create("Prescription", typeof(PatientProfile), typeof(PrescriptionItem),
			new PatientProfile(), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((PrescriptionItem)bindable).SetupAccessibility());

		/// <summary>
		///     The is refillable property
		/// </summary>
		public static BindableProperty IsRefillableProperty = BindableProperty.Create("IsRefillable", typeof(bool), typeof(PrescriptionItem),
			false, BindingMode.TwoWay);

		/// <summary>
		///     The is autofill property
		/// </summary>
		public static BindableProperty IsAutofillProperty = BindableProperty.Create("IsAutofill", typeof(bool), typeof(PrescriptionItem),
			false);

	    /// <summary>
	    /// Bottom margin of the store label in row 4; the constructor with a prescription picks it
	    /// from IsAutofill.
	    /// </summary>
	    public static BindableProperty LastLabelMarginProperty = BindableProperty.Create("LastLabelMargin", typeof(Thickness), typeof(PrescriptionItem),
	        new Thickness(0, 0, 0, 0));

		/// <summary>
		///     Initializes a new instance of the <see cref="PrescriptionItem" /> class.
		/// </summary>
		public PrescriptionItem()
		{
			InitializeComponent();

			// With this constructor Prescription is still the default empty PatientProfile; the
			// spoken summary is built again when Prescription is bound later.
			SetupAccessibility();
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="PrescriptionItem" /> class.
		/// </summary>
		/// <param name="prescription">The prescription.</param>
		public PrescriptionItem(PatientProfile prescription)
		{
			// InitializeComponent must run first so the bindings in the layout exist before
			// Prescription is set.
			InitializeComponent();

			Prescription = prescription;
			// Only the value 1 turns the badge on; any other isAutofill value hides it.
			IsAutofill = Prescription.isAutofill == 1;
		    // Row 5 holds the auto-refill badge, which has its own 15 bottom margin; when it is
		    // hidden the store label in row 4 becomes the last row and takes an 11 bottom margin
		    // so the card keeps space at its foot.
		    LastLabelMargin = IsAutofill ? new Thickness(15, 0, 0, 0) : new Thickness(15, 0, 0, 11);

            SetupAccessibility();
        }

		/// <summary>
		///     Setups the accessibility.
		/// </summary>
		void SetupAccessibility()
		{
			// Builds one spoken summary from the same converters the labels bind to, so the screen
			// reader reads the card as a single item.
			var drugName = PrescriptionConverter.ConvertName(Prescription);
			var rx = PrescriptionConverter.ConvertRx(Prescription);
			var refills = PrescriptionConverter.ConvertRefills(Prescription);
			var expires = PrescriptionConverter.ConvertExpires(Prescription, true);

            // The format string takes four slots in this order: drug name, Rx number, refills,
            // expiry.
            var accessibilityHint = string.Format(AppText.Get("Accessibility_Prescription_Item_Format"), drugName, rx, refills, expires);

			SetValue(AutomationProperties.NameProperty, accessibilityHint);
			SetValue(AutomationProperties.HelpTextProperty, AppText.Get("Accessibility_Double_Tap"));
			SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
		}

		/// <summary>
		///     Gets or sets the refill check box.
		/// </summary>
		/// <value>
		///     The refill check box.
		/// </value>
		public BatchRefillCheckBox RefillCheckBox
		{
			// Exposes the check box named in the layout so callers can read or replace it.
			get { return refillCheckBox; }
			set { refillCheckBox = value; }
		}

		/// <summary>
		///     Gets or sets the click command.
		/// </summary>
		/// <value>
		///     The click command.
		/// </value>
		public Command ClickCommand
		{
			get { return (Command) GetValue(ClickCommandProperty); }
			set { SetValue(ClickCommandProperty, value); }
		}

		/// <summary>
		///     Gets or sets the prescription.
		/// </summary>
		/// <value>
		///     The prescription.
		/// </value>
		public PatientProfile Prescription
		{
			get { return (PatientProfile) GetValue(PrescriptionProperty); }
			set { SetValue(PrescriptionProperty, value); }
		}

		/// <summary>
		///     Gets or sets a value indicating whether this instance is refillable.
		/// </summary>
		/// <value>
		///     <c>true</c> if this instance is refillable; otherwise, <c>false</c>.
		/// </value>
		public bool IsRefillable
		{
			get { return (bool) GetValue(IsRefillableProperty); }
			set { SetValue(IsRefillableProperty, value); }
		}

		/// <summary>
		///     Gets or sets a value indicating whether this instance is autofill.
		/// </summary>
		/// <value>
		///     <c>true</c> if this instance is autofill; otherwise, <c>false</c>.
		/// </value>
		public bool IsAutofill
		{
			get { return (bool) GetValue(IsAutofillProperty); }
			set { SetValue(IsAutofillProperty, value); }
		}

	    public Thickness LastLabelMargin
	    {
	        get { return (Thickness) GetValue(LastLabelMarginProperty); }
	        set { SetValue(LastLabelMarginProperty, value); }
	    }
	}
}

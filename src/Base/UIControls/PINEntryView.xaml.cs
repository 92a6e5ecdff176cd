/*
 * A numeric entry control that exposes its digits through the two-way bindable PIN property. The
 * constructor loads the XAML, then builds a padded Entry in code and puts it inside IdNumberFrame.
 * Each text change is run through the phone-number cleaner, written back to the field and copied
 * into PIN unless it is empty.
 */
using TorvaNia.Base.Services;
using Xamarin.Forms;
using TorvaNia.Base.i18n;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PINEntryView : ContentView
	{
		/// <summary>
		/// The TwoWay default lets a bound view model receive the PIN without setting a binding
		/// mode.
		/// </summary>
		public static readonly BindableProperty PINProperty
			= BindableProperty.Create(
			  propertyName:              "PIN",
			  returnType:                typeof(string),
			  declaringType:             typeof(PINEntryView),
			  defaultValue:              string.Empty,
			  defaultBindingMode:        BindingMode.TwoWay,
			  validateValue:             null,
			  propertyChanged:           null );

        public string PIN
        {
	        get => (string)GetValue( PINProperty );
	        set => SetValue( PINProperty, value );
        }

        public PINEntryView()
        {
            this.InitializeComponent();
            // This must follow InitializeComponent, because SetupIdNumber uses IdNumberFrame,
            // which the XAML creates.
            SetupIdNumber();
        }

        protected Entry IdNumber;

        private void SetupIdNumber()
        {
            var paddingSize = 10;
            this.IdNumberFrame.Padding = paddingSize;

            this.IdNumber = new EntryWithPadding( -1, paddingSize, -1, 0 );
            this.IdNumber.Keyboard = Keyboard.Numeric;
            this.IdNumber.FontSize = 48;
            this.IdNumber.HorizontalTextAlignment = TextAlignment.Center;
            this.IdNumber.IsSpellCheckEnabled = false;
            this.IdNumber.IsTextPredictionEnabled = false;
            this.IdNumber.SetValue( AutomationProperties.IsInAccessibleTreeProperty, true );
            this.IdNumber.SetValue( AutomationProperties.NameProperty, AppResources.Get( "Account_PINNumber" ) );
            this.IdNumber.MaxLength = 10;

            this.IdNumber.TextChanged += IdNumberChanged;

            this.IdNumberFrame.Content = this.IdNumber;
        }

        private void IdNumberChanged( object sender, TextChangedEventArgs args )
        {
            var sent = (Entry)sender;
            if ( sent == null )
            {
                return;
            }

            var cleaned = Validator.Instance.PhoneNumber.Clean( args.NewTextValue );
            // Assigning Text raises TextChanged again when the cleaned value differs, so this
            // handler runs a second time.
            sent.Text = cleaned;

            // Empty text returns early, so clearing the field leaves PIN at its last non-empty
            // value.
            if ( sent.Text.Length == 0 )
            {
                return;
            }

            PIN = sent.Text;
        }
    }
}

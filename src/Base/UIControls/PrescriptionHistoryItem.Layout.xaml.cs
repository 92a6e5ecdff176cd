/*
 * Builds a prescription history row in code instead of parsed XAML. The grid binds to the control
 * itself, so every value label reads this control's Prescription property through its own
 * converter. The converters are created once, registered in Resources under their names, and
 * passed straight into the bindings. Row 0 holds the drug name across both columns, and rows 1 to
 * 6 each pair a localized caption with a converted value. The price pair in row 6 is shown or
 * hidden by a separate converter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.i18n;
using TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter;
namespace TorvaNia.Base.UIControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrescriptionHistoryItem : ContentView
	{
		private void InitializeComponent ()
		{
			var drugNameConverter = new DrugNameConverter ();
			var statusConverter = new StatusConverter ();
			var rxConverter = new RxConverter ();
			var autofillConverter = new AutofillConverter ();
			var quantityConverter = new QuantityConverter ();
			var soldConverter = new SoldConverter ();
			var patientPayConverter = new PatientPayConverter ();
			var patientPayDisplayConverter = new PatientPayDisplayConverter ();

			@this = this;
			Resources = new ResourceDictionary {
				{ "drugNameConverter", drugNameConverter },
				{ "statusConverter", statusConverter },
				{ "rxConverter", rxConverter },
				{ "autofillConverter", autofillConverter },
				{ "quantityConverter", quantityConverter },
				{ "soldConverter", soldConverter },
				{ "patientPayConverter", patientPayConverter },
				{ "patientPayDisplayConverter", patientPayDisplayConverter }
			};

			// Column 0 holds captions at a fixed width of 90 and column 1 takes the remaining
			// width. Seven auto-height rows fit the drug name plus six caption/value pairs, so
			// adding a field means raising the row count too.
			var grid = new Grid {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Setting the grid's context to the control makes the "Prescription" path in each
			// binding resolve against this control rather than an inherited context.
			grid.BindingContext = this;
			grid.BackgroundColor = GetAppResource<Color> ("FormBackgroundColor");
			grid.Padding = new Thickness (15d);
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (90) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			for (int row = 0; row < 7; row++)
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			var drugNameLabel = new Label ();
			Grid.SetRow (drugNameLabel, 0);
			Grid.SetColumn (drugNameLabel, 0);
			Grid.SetColumnSpan (drugNameLabel, 2);
			// The drug name is bound three times, to text, help text and accessible name, so
			// screen readers announce the same converted string that is displayed.
			drugNameLabel.SetBinding (Label.TextProperty, PrescriptionBinding (drugNameConverter));
			drugNameLabel.Style = GetAppResource<Style> ("PrescriptionDrugNameStyle");
			drugNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
			drugNameLabel.SetBinding (AutomationProperties.HelpTextProperty, PrescriptionBinding (drugNameConverter));
			AutomationProperties.SetIsInAccessibleTree (drugNameLabel, true);
			drugNameLabel.SetBinding (AutomationProperties.NameProperty, PrescriptionBinding (drugNameConverter));
			grid.Children.Add (drugNameLabel);

			grid.Children.Add (CreateCaptionLabel (1, "PrescriptionItem_StatusLabel"));
			grid.Children.Add (CreateValueLabel (1, statusConverter));

			grid.Children.Add (CreateCaptionLabel (2, "PrescriptionItem_RxLabel"));
			grid.Children.Add (CreateValueLabel (2, rxConverter));

			grid.Children.Add (CreateCaptionLabel (3, "PrescriptionItem_AutofillLabel"));
			grid.Children.Add (CreateValueLabel (3, autofillConverter));

			grid.Children.Add (CreateCaptionLabel (4, "PrescriptionItem_QuantityLabel"));
			grid.Children.Add (CreateValueLabel (4, quantityConverter));

			grid.Children.Add (CreateCaptionLabel (5, "PrescriptionItem_SoldLabel"));
			grid.Children.Add (CreateValueLabel (5, soldConverter));

			var priceCaption = CreateCaptionLabel (6, "PrescriptionItem_PriceLabel");
			// Caption and value both bind IsVisible through the same display converter, so the
			// pair always appears or hides together, while patientPayConverter supplies only the
			// text.
			priceCaption.SetBinding (VisualElement.IsVisibleProperty, PrescriptionBinding (patientPayDisplayConverter));
			grid.Children.Add (priceCaption);

			var priceValue = CreateValueLabel (6, patientPayConverter);
			priceValue.SetBinding (VisualElement.IsVisibleProperty, PrescriptionBinding (patientPayDisplayConverter));
			grid.Children.Add (priceValue);

			Content = grid;
		}

		/// <summary>
		/// Caption text is resolved once when the label is built and set as a plain value, so it
		/// does not follow later language changes the way bound values would.
		/// </summary>
		private static Label CreateCaptionLabel (int row, string textKey)
		{
			var label = new Label ();
			Grid.SetRow (label, row);
			Grid.SetColumn (label, 0);
			string text = Localize (textKey);
			label.Text = text;
			label.Style = GetAppResource<Style> ("PrescriptionLabelStyle");
			label.LineBreakMode = LineBreakMode.TailTruncation;
			AutomationProperties.SetHelpText (label, text);
			AutomationProperties.SetIsInAccessibleTree (label, true);
			AutomationProperties.SetName (label, text);
			return label;
		}

		/// <summary>
		/// Unlike captions, value labels bind text and accessibility properties, so they update
		/// whenever Prescription changes.
		/// </summary>
		private static Label CreateValueLabel (int row, IValueConverter converter)
		{
			var label = new Label ();
			Grid.SetRow (label, row);
			Grid.SetColumn (label, 1);
			label.SetBinding (Label.TextProperty, PrescriptionBinding (converter));
			label.Style = GetAppResource<Style> ("BaseLabel");
			label.LineBreakMode = LineBreakMode.TailTruncation;
			label.SetBinding (AutomationProperties.HelpTextProperty, PrescriptionBinding (converter));
			AutomationProperties.SetIsInAccessibleTree (label, true);
			label.SetBinding (AutomationProperties.NameProperty, PrescriptionBinding (converter));
			return label;
		}

		/// <summary>
		/// Each call returns a new Binding, so every bound property gets its own instance that
		/// shares only the converter.
		/// </summary>
		private static Binding PrescriptionBinding (IValueConverter converter)
		{
			return new Binding ("Prescription", converter: converter);
		}

		private static string Localize (string key)
		{
			// Runs the AppText markup extension directly with no service provider and casts its
			// result to string.
			return (string)((IMarkupExtension)new AppText { Text = key }).ProvideValue (null);
		}

		private static T GetAppResource<T> (string key)
		{
			// Looks up the key in the application-wide resources, not the control's own Resources,
			// and a value of another type fails the cast.
			return (T)Application.Current.Resources[key];
		}
	}
}

/*
 * Builds the refill review page's visual tree in code: a title, a framed column of sections
 * (store, contact, prescription buttons, prescription list, pickup time) and a submit/cancel
 * button column at the bottom. Section values come from bindings against the page's binding
 * context (Data.SelectedStore, Data.Contact, Data.RxNumbers, Data.PickupTime, RxListView,
 * EditButtonLayout, DisplayRefillPickupTime), so they fill in only once a context is set. Styles,
 * colors and text are read from Application.Current.Resources and AppText through static helpers,
 * so application resources must be loaded before InitializeComponent runs. Taps and clicks go to
 * handlers declared elsewhere in the partial class.
 */
using System;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RefillReview : BasePage {
		/// <summary>
		/// Assigned in InitializeComponent. InfoView wraps the framed sections and ButtonsView
		/// holds the submit and cancel buttons.
		/// </summary>
		private StackLayout InfoView;
		private StackLayout ButtonsView;

		private void InitializeComponent ()
		{
			var storeConverter = new RefillReviewConverter.StoreToStringConverter ();
			var contactConverter = new RefillReviewConverter.ContactToStringConverter ();
			var isRxShowButtonConverter = new RefillReviewConverter.IsRxShowButtonConverter ();
			var isRxShowListConverter = new RefillReviewConverter.IsRxShowListConverter ();
			// The converters are registered under keys in the page resources. The bindings below
			// also use the same local instances directly, so they do not look the converters up by
			// key.
			var resources = new ResourceDictionary ();
			resources.Add ("storeConverter", storeConverter);
			resources.Add ("contactConverter", contactConverter);
			resources.Add ("isRxShowButtonConverter", isRxShowButtonConverter);
			resources.Add ("isRxShowListConverter", isRxShowListConverter);
			Resources = resources;

			// Read once and passed to every section so they share one background color. A later
			// change to the application resource does not reach these views.
			Color formBackground = FindResource<Color> ("FormBackgroundColor");

			var mainLayout = new StackLayout {
				Style = FindResource<Style> ("FormView"),
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Spacing = 20
			};

			var titleLayout = new StackLayout {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill
			};
			titleLayout.Children.Add (new Label {
				Text = "Confirm your information",
				Style = FindResource<Style> ("BaseLabel")
			});
			mainLayout.Children.Add (titleLayout);

			// Store section
			var storeInfo = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = formBackground
			};
			storeInfo.Children.Add (CreateHeaderLayout ("RefillReview_StoreLabel", formBackground));
			var storeValueLayout = new StackLayout {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			var storeLabel = new Label { Style = FindResource<Style> ("BaseLabel") };
			// The path is relative to the page's binding context. storeConverter turns the
			// selected store object into the label text.
			storeLabel.SetBinding (Label.TextProperty, new Binding ("Data.SelectedStore", converter: storeConverter));
			storeValueLayout.Children.Add (storeLabel);
			storeInfo.Children.Add (storeValueLayout);
			var storeGrid = CreateSectionGrid (formBackground, ContactInfoReview_Clicked);
			// Column 0 (star width) holds the section content and column 1 (50 units) holds the
			// edit button view.
			storeGrid.Children.Add (storeInfo, 0, 0);
			storeGrid.Children.Add (CreateEditButtonView (), 1, 0);

			// Contact section
			var contactInfo = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = formBackground
			};
			contactInfo.Children.Add (CreateHeaderLayout ("RefillReview_ContactLabel", formBackground));
			var contactValueLayout = new StackLayout {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0
			};
			var contactLabel = new Label { Style = FindResource<Style> ("BaseLabel") };
			contactLabel.SetBinding (Label.TextProperty, new Binding ("Data.Contact", converter: contactConverter));
			contactValueLayout.Children.Add (contactLabel);
			contactInfo.Children.Add (contactValueLayout);
			var contactGrid = CreateSectionGrid (formBackground, ContactInfoReview_Clicked);
			contactGrid.Children.Add (contactInfo, 0, 0);
			contactGrid.Children.Add (CreateEditButtonView (), 1, 0);

			// Prescription buttons
			var rxButtonLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (0, 10),
				BackgroundColor = formBackground
			};
			// rxButtonLayout and rxListLayout both bind to Data.RxNumbers but use different
			// converters, so one value decides whether the button row or the list is shown.
			rxButtonLayout.SetBinding (VisualElement.IsVisibleProperty, new Binding ("Data.RxNumbers", converter: isRxShowButtonConverter));
			var rxButton = CreateButton ("WhiteButton", "RefillReview_RxBtnLabel", RxButton_Clicked);
			rxButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			rxButtonLayout.Children.Add (rxButton);
			var autofillButton = CreateButton ("WhiteButton", "Label_RequestAutofill", AutofillClicked);
			autofillButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			// The feature flag is read once when the page is built and is not bound, so later
			// changes to it do not show or hide this button.
			autofillButton.IsVisible = Features.IsEnableAutoRefill;
			rxButtonLayout.Children.Add (autofillButton);

			// Prescription list
			var rxListLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = formBackground
			};
			rxListLayout.SetBinding (VisualElement.IsVisibleProperty, new Binding ("Data.RxNumbers", converter: isRxShowListConverter));
			var rxHeaderLayout = new StackLayout {
				Padding = new Thickness (10, 10, 10, 0),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = formBackground
			};
			rxHeaderLayout.Children.Add (CreateHeaderLabel ("RefillReview_RxLabel"));
			rxListLayout.Children.Add (rxHeaderLayout);

			var autofillLayout = new StackLayout {
				Padding = new Thickness (10, 0),
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = formBackground,
				IsVisible = Features.IsEnableAutoRefill
			};
			// Tapping the autofill label calls the same handler as the autofill button in the
			// button row.
			var autofillTap = new TapGestureRecognizer ();
			autofillTap.Tapped += AutofillClicked;
			autofillLayout.GestureRecognizers.Add (autofillTap);
			autofillLayout.Children.Add (new Label {
				Text = Translate ("Label_RequestAutofill"),
				TextColor = FindResource<Color> ("MainColor1"),
				Style = FindResource<Style> ("BaseLabel")
			});
			rxListLayout.Children.Add (autofillLayout);

			var rxGrid = CreateSectionGrid (formBackground, RxReview_Clicked);
			var rxListView = new ContentView ();
			// The prescription list view is supplied whole by the binding context's RxListView
			// property rather than built here.
			rxListView.SetBinding (ContentView.ContentProperty, "RxListView");
			rxGrid.Children.Add (rxListView, 0, 0);
			rxGrid.Children.Add (CreateEditButtonView (), 1, 0);
			rxListLayout.Children.Add (rxGrid);

			// Pickup section
			var pickupGrid = CreateSectionGrid (formBackground, PickupReview_Clicked);
			// Only the pickup section's visibility is bound to a flag on the binding context. The
			// other sections depend on the prescription converters or are always shown.
			pickupGrid.SetBinding (VisualElement.IsVisibleProperty, "DisplayRefillPickupTime");
			var pickupInfo = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = formBackground
			};
			var pickupHeaderLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = formBackground
			};
			pickupHeaderLayout.Children.Add (CreateHeaderLabel ("RefillReview_PickupLabel"));
			pickupInfo.Children.Add (pickupHeaderLayout);
			var pickupValueLayout = new StackLayout {
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill
			};
			var pickupLabel = new Label { Style = FindResource<Style> ("BaseLabel") };
			// The format string renders the pickup DateTime as abbreviated weekday, abbreviated
			// month, day without a leading zero, then 12-hour time with an AM/PM marker, using the
			// current culture's names.
			pickupLabel.SetBinding (Label.TextProperty, new Binding ("Data.PickupTime", stringFormat: "{0:ddd MMM d, h:mm tt}"));
			pickupValueLayout.Children.Add (pickupLabel);
			pickupInfo.Children.Add (pickupValueLayout);
			pickupGrid.Children.Add (pickupInfo, 0, 0);
			pickupGrid.Children.Add (CreateEditButtonView (), 1, 0);

			// A spacing of 1 over the separator-colored background lets that color show through
			// between sections as thin dividing lines.
			var sectionsLayout = new StackLayout {
				Spacing = 1,
				BackgroundColor = FindResource<Color> ("FormSeparatorColor")
			};
			// This insertion order sets the on-screen order of the sections from top to bottom.
			sectionsLayout.Children.Add (storeGrid);
			sectionsLayout.Children.Add (contactGrid);
			sectionsLayout.Children.Add (rxButtonLayout);
			sectionsLayout.Children.Add (rxListLayout);
			sectionsLayout.Children.Add (pickupGrid);

			var frame = new Frame {
				HasShadow = true,
				Padding = new Thickness (10),
				CornerRadius = 0f,
				Content = sectionsLayout
			};

			InfoView = new StackLayout {
				StyleId = "InfoView",
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill
			};
			InfoView.Children.Add (frame);
			mainLayout.Children.Add (InfoView);

			ButtonsView = new StackLayout {
				StyleId = "ButtonsView",
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				Spacing = 10
			};
			ButtonsView.Children.Add (CreateButton ("ColorButton", "Btn_Submit", Continue_Clicked));
			ButtonsView.Children.Add (CreateButton ("WhiteButton", "Btn_Cancel", Cancel_Clicked));
			mainLayout.Children.Add (ButtonsView);

			// The finished tree is handed to BasePage through MainContent rather than assigned to
			// Content directly.
			MainContent = mainLayout;
		}

		private static T FindResource<T> (string key)
		{
			// This casts straight from the application-level dictionary, so a missing key or a
			// value of another type fails here at runtime. Page-level Resources are not searched.
			return (T)Application.Current.Resources [key];
		}

		private static string Translate (string key)
		{
			// Runs the AppText markup extension outside XAML with a null service provider and
			// casts the result to string. This relies on AppText resolving the key without any
			// provider services.
			return (string)new AppText { Text = key }.ProvideValue (null);
		}

		private static Label CreateHeaderLabel (string textKey)
		{
			return new Label {
				Text = Translate (textKey),
				Style = FindResource<Style> ("HeaderStyle")
			};
		}

		private static StackLayout CreateHeaderLayout (string textKey, Color background)
		{
			var layout = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = background
			};
			layout.Children.Add (CreateHeaderLabel (textKey));
			return layout;
		}

		private static Grid CreateSectionGrid (Color background, EventHandler tapped)
		{
			// One Auto-height row with a star column beside a fixed 50-unit column. The content
			// takes all the width left after the edit button slot and 10 units of column spacing.
			var grid = new Grid {
				BackgroundColor = background,
				ColumnSpacing = 10,
				Padding = new Thickness (10),
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (50) }
				},
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto }
				}
			};
			var tap = new TapGestureRecognizer ();
			// Each grid gets its own recognizer, so a tap anywhere in the grid, including over the
			// edit button column, raises the handler for that section.
			tap.Tapped += tapped;
			grid.GestureRecognizers.Add (tap);
			return grid;
		}

		private static ContentView CreateEditButtonView ()
		{
			var view = new ContentView ();
			// Each call returns a new ContentView whose content comes from the binding context's
			// EditButtonLayout property.
			view.SetBinding (ContentView.ContentProperty, "EditButtonLayout");
			return view;
		}

		private static Button CreateButton (string styleKey, string textKey, EventHandler clicked)
		{
			var button = new Button {
				Style = FindResource<Style> (styleKey),
				Text = Translate (textKey)
			};
			button.Clicked += clicked;
			// The accessible name reuses the same translated text as the visible label, so screen
			// readers announce what is displayed.
			AutomationProperties.SetName (button, Translate (textKey));
			AutomationProperties.SetIsInAccessibleTree (button, true);
			return button;
		}
	}
}

/*
 * Builds the create-account form in code: a personal-details group, a store picker, a login group
 * with password rules, and Create and Cancel buttons, all inside formView, which becomes
 * MainContent. Every field binds to a path under Data on the page's binding context. All rows bind
 * their label width to the same LabelWidth, so the labels line up. Styles and colours come through
 * GetResource and texts through LocalText, so every key used must exist in the page or application
 * resources. The buttons are wired to Create_Clicked and Cancel_Clicked.
 */
using System;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TorvaNia.Base.Views
{
	public partial class CreateAccount : BasePage
	{
		#region Controls

		/// <summary>
		/// These fields hold the controls built below, so other parts of the class can reach them
		/// once InitializeComponent has run; before that they are null.
		/// </summary>
		private StackLayout TopView;
		private TextBox FirstName;
		private TextBox LastName;
		private TextBox Nickname;
		private TextBox Dob;
		private TextBox RxNumber;
		private TextBox Email;
		private TextBox Username;
		private TextBox Password;
		private TextBox PasswordConfirm;
		private Label PasswordInstructions;
		private StackLayout ButtonsView;

		#endregion

		#region Layout

		/// <summary>
		/// Builds the whole page in code. The order in which children are added is the order on
		/// screen, top to bottom.
		/// </summary>
		private void InitializeComponent ()
		{
			// Outer column: TopView expands at the top, and ButtonsView, added last, takes the
			// end.
			var formView = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = GetResource<Style> ("FormView")
			};

			// TopView holds everything above the buttons; zero padding and spacing leave all gaps
			// to its children's margins and spacer strips.
			TopView = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (0),
				Spacing = 0
			};

			// Section headers share MainColor1, bold text and BaseLabel; only their top margins
			// differ.
			TopView.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_Header1"),
				TextColor = GetResource<Color> ("MainColor1"),
				FontAttributes = FontAttributes.Bold,
				Style = GetResource<Style> ("BaseLabel")
			});

			// The fixed 60-unit height with AspectFit scales the image to that height without
			// distortion, inside a 30-unit margin on every side.
			var headerImage = new Image
			{
				Source = Images.AddPatient,
				HeightRequest = 60,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness (30),
				Aspect = Aspect.AspectFit
			};
			// The header image is put in the accessibility tree with the login header text as both
			// name and help text, so screen readers announce it instead of skipping it.
			AutomationProperties.SetHelpText (headerImage, LocalText ("AccountLogin_Header"));
			AutomationProperties.SetIsInAccessibleTree (headerImage, true);
			AutomationProperties.SetName (headerImage, LocalText ("AccountLogin_Header"));
			TopView.Children.Add (headerImage);

			TopView.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_Instruction"),
				Style = GetResource<Style> ("BaseLabel")
			});

			// The 30-unit top margin separates the required-fields note from the instructions
			// above it.
			TopView.Children.Add (new Label
			{
				Text = LocalText ("Required_Fields_Label"),
				Margin = new Thickness (0, 30, 0, 0),
				Style = GetResource<Style> ("RequiredLabel")
			});

			TopView.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_Header2"),
				TextColor = GetResource<Color> ("MainColor1"),
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness (0, 10, 0, 0),
				Style = GetResource<Style> ("BaseLabel")
			});

			// With a spacing of 1 and the separator color as background, each 1-unit gap between
			// rows shows as a divider line.
			var personalForm = new StackLayout
			{
				Spacing = 1,
				BackgroundColor = GetResource<Color> ("FormSeparatorColor")
			};

			FirstName = new TextBox ();
			// Two-way, so typing updates Data.FirstName and changes to it refresh the field; the
			// other personal fields bind the same way.
			FirstName.SetBinding (TextBox.TextProperty, new Binding ("Data.FirstName", BindingMode.TwoWay));
			FirstName.SetValue (TextBox.IsNameProperty, true);
			FirstName.LabelText = LocalText ("Label_FirstName");
			FirstName.SetValue (TextBox.IsRequiredProperty, true);
			FirstName.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			FirstName.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			// The first row of a group gets no top margin, so it sits flush under its header.
			// Username does the same.
			FirstName.SetValue (TextBox.TopMarginProperty, 0d);
			personalForm.Children.Add (FirstName);

			LastName = new TextBox ();
			LastName.SetBinding (TextBox.TextProperty, new Binding ("Data.LastName", BindingMode.TwoWay));
			LastName.SetValue (TextBox.IsNameProperty, true);
			LastName.LabelText = LocalText ("Label_LastName");
			LastName.SetValue (TextBox.IsRequiredProperty, true);
			LastName.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			LastName.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			personalForm.Children.Add (LastName);

			Nickname = new TextBox ();
			Nickname.SetBinding (TextBox.TextProperty, new Binding ("Data.Nickname", BindingMode.TwoWay));
			Nickname.SetValue (TextBox.IsNameProperty, true);
			Nickname.LabelText = LocalText ("Label_Nickname");
			Nickname.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			Nickname.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			// Nickname is the only personal field without IsRequired; its placeholder marks it as
			// optional instead.
			Nickname.PlaceHolder = LocalText ("Label_Optional");
			personalForm.Children.Add (Nickname);

			Dob = new TextBox ();
			Dob.SetBinding (TextBox.TextProperty, new Binding ("Data.Dob", BindingMode.TwoWay));
			// Marked as a date, with a numeric keyboard and an mm/dd/yyyy placeholder.
			Dob.SetValue (TextBox.IsDateProperty, true);
			Dob.SetValue (TextBox.KeyboardTypeProperty, Keyboard.Numeric);
			Dob.SetValue (TextBox.PlaceHolderProperty, "mm/dd/yyyy");
			Dob.LabelText = LocalText ("Label_Birthdate");
			Dob.SetValue (TextBox.IsRequiredProperty, true);
			Dob.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			Dob.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			personalForm.Children.Add (Dob);

			RxNumber = new TextBox ();
			RxNumber.SetBinding (TextBox.TextProperty, new Binding ("Data.RxNumber", BindingMode.TwoWay));
			RxNumber.LabelText = LocalText ("Label_RxNumber");
			RxNumber.SetValue (TextBox.IsRequiredProperty, true);
			RxNumber.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			RxNumber.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			RxNumber.SetValue (TextBox.KeyboardTypeProperty, Keyboard.Numeric);
			personalForm.Children.Add (RxNumber);

			Email = new TextBox ();
			Email.SetBinding (TextBox.TextProperty, new Binding ("Data.Email", BindingMode.TwoWay));
			Email.LabelText = LocalText ("Label_Email");
			Email.SetValue (TextBox.IsRequiredProperty, true);
			Email.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			Email.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			Email.SetValue (TextBox.KeyboardTypeProperty, Keyboard.Email);
			personalForm.Children.Add (Email);

			// A 1-unit strip in the form background color closes the group, so the last row has no
			// visible divider under it.
			personalForm.Children.Add (new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = GetResource<Color> ("FormBackgroundColor")
			});
			TopView.Children.Add (personalForm);

			// The 50-unit top margin opens a new section; the login header uses the same gap.
			TopView.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_SelectStoreHeader"),
				TextColor = GetResource<Color> ("MainColor1"),
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness (0, 50, 0, 0),
				Style = GetResource<Style> ("BaseLabel")
			});

			// Unlike the two field groups, this one has no separator background and uses 20-unit
			// spacing, so its children are set apart by plain gaps rather than divider lines.
			var storeForm = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (0),
				Spacing = 20
			};

			storeForm.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_StoreInstruction"),
				Style = GetResource<Style> ("BaseLabel")
			});

			var selectedStore = new SelectedStoreView ();
			// The store view is bound to the selected store, and taps on it go to the view model's
			// StoreClicked command.
			selectedStore.SetBinding (SelectedStoreView.StoreProperty, new Binding ("Data.SelectedStore"));
			selectedStore.SetBinding (SelectedStoreView.ClickCommandProperty, new Binding ("StoreClicked"));
			storeForm.Children.Add (selectedStore);

			// A 1-unit strip in the form background colour, matching the one that ends the
			// personal group.
			storeForm.Children.Add (new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = GetResource<Color> ("FormBackgroundColor")
			});
			TopView.Children.Add (storeForm);

			TopView.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_Header3"),
				TextColor = GetResource<Color> ("MainColor1"),
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness (0, 50, 0, 0),
				Style = GetResource<Style> ("BaseLabel")
			});

			// The same divider layout as the personal group: 1-unit spacing over the separator
			// colour.
			var loginForm = new StackLayout
			{
				Spacing = 1,
				BackgroundColor = GetResource<Color> ("FormSeparatorColor")
			};

			Username = new TextBox ();
			// These login bindings give no mode, so they use TextBox.TextProperty's default
			// binding mode rather than the explicit TwoWay of the personal fields.
			Username.SetBinding (TextBox.TextProperty, new Binding ("Data.Username"));
			Username.LabelText = LocalText ("Label_Username");
			Username.SetValue (TextBox.IsRequiredProperty, true);
			Username.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			Username.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			Username.SetValue (TextBox.TopMarginProperty, 0d);
			loginForm.Children.Add (Username);

			Password = new TextBox ();
			Password.SetBinding (TextBox.TextProperty, new Binding ("Data.Password"));
			Password.LabelText = LocalText ("Label_Password");
			Password.SetValue (TextBox.IsRequiredProperty, true);
			Password.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			Password.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			// IsPassword is set on both password rows; PasswordConfirm also shows a hint as its
			// placeholder.
			Password.SetValue (TextBox.IsPasswordProperty, true);
			loginForm.Children.Add (Password);

			PasswordConfirm = new TextBox ();
			PasswordConfirm.SetBinding (TextBox.TextProperty, new Binding ("Data.PasswordConfirm"));
			PasswordConfirm.LabelText = LocalText ("Label_PasswordConfirm");
			PasswordConfirm.SetValue (TextBox.IsRequiredProperty, true);
			PasswordConfirm.LabelTextColor = GetResource<Color> ("FormTextBoxLabelColor");
			PasswordConfirm.SetBinding (TextBox.LabelTextWidthProperty, new Binding ("LabelWidth"));
			PasswordConfirm.SetValue (TextBox.IsPasswordProperty, true);
			PasswordConfirm.PlaceHolder = LocalText ("Label_PasswordConfirmHint");
			loginForm.Children.Add (PasswordConfirm);

			// This 10-unit strip leaves a gap between the last login row and the password
			// instructions.
			loginForm.Children.Add (new BoxView
			{
				HeightRequest = 10,
				BackgroundColor = GetResource<Color> ("FormBackgroundColor")
			});
			TopView.Children.Add (loginForm);

			// Kept in a field and placed directly under loginForm, in the form background colour,
			// so it reads as part of the form.
			PasswordInstructions = new Label
			{
				BackgroundColor = GetResource<Color> ("FormBackgroundColor"),
				Style = GetResource<Style> ("CreateAccountPasswordRestrictions")
			};
			TopView.Children.Add (PasswordInstructions);

			// A 25-unit spacer keeps the end of TopView's content clear of the buttons.
			TopView.Children.Add (new BoxView
			{
				HeightRequest = 25,
				BackgroundColor = GetResource<Color> ("FormBackgroundColor")
			});
			formView.Children.Add (TopView);

			// EndAndExpand pushes the buttons to the bottom of formView when the form is shorter
			// than the space available.
			ButtonsView = new StackLayout
			{
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness (0),
				Spacing = 10
			};

			var createButton = new Button
			{
				Style = GetResource<Style> ("ColorButton"),
				Text = LocalText ("CreateAccount_CreateBtn")
			};
			createButton.Clicked += Create_Clicked;
			AutomationProperties.SetName (createButton, LocalText ("CreateAccount_CreateBtn"));
			AutomationProperties.SetIsInAccessibleTree (createButton, true);
			ButtonsView.Children.Add (createButton);

			// Cancel uses the WhiteButton style and sits under Create, 10 units apart.
			var cancelButton = new Button
			{
				Style = GetResource<Style> ("WhiteButton"),
				Text = LocalText ("Btn_Cancel")
			};
			cancelButton.Clicked += Cancel_Clicked;
			AutomationProperties.SetName (cancelButton, LocalText ("Btn_Cancel"));
			AutomationProperties.SetIsInAccessibleTree (cancelButton, true);
			ButtonsView.Children.Add (cancelButton);

			formView.Children.Add (ButtonsView);

			MainContent = formView;
		}

		/// <summary>
		/// Looks in the page's own resources first, then in the application resources. If neither
		/// has the key, the application dictionary indexer throws. A value of another type makes
		/// the cast throw.
		/// </summary>
		private T GetResource<T> (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
			{
				// Colours are stored boxed in the dictionary, so the cast unboxes them, and T must
				// match the stored type exactly.
				return (T)value;
			}

			return (T)Application.Current.Resources[key];
		}

		/// <summary>
		/// Resolves a localized string by running the AppText markup extension directly with a null
		/// service provider. It returns whatever the extension produces for the key.
		/// </summary>
		private static string LocalText (string key)
		{
			// Each call builds a new AppText; with a null service provider, the extension gets no
			// target object or property information.
			return (string)new AppText { Text = key }.ProvideValue (null);
		}

		#endregion

	}
}

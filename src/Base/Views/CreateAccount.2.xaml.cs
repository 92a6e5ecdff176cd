using System;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TorvaNia.Base.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateAccount : BasePage
	{
		#region Controls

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

		#region Constructors
		
		public CreateAccount ()
		{
			InitializeComponent ();
		}

		protected override void OnDisappearing ()
		{
            FirstName.Focused -= FirstName_Focused;
            LastName.Focused -= LastName_Focused;
            Nickname.Focused -= Nickname_Focused;
            Dob.Focused -= Dob_Focused;
            RxNumber.Focused -= RxNumber_Focused;
            Email.Focused -= Email_Focused;
            Username.Focused -= Username_Focused;
            Password.Focused -= Password_Focused;
            PasswordConfirm.Focused -= PasswordConfirm_Focused;

            FirstName.Unfocused -= FirstName_Unfocused;
            LastName.Unfocused -= LastName_Unfocused;
            Nickname.Unfocused -= Nickname_Unfocused;
            Dob.Unfocused -= Dob_Unfocused;
            RxNumber.Unfocused -= RxNumber_Unfocused;
            Email.Unfocused -= Email_Unfocused;
            Username.Unfocused -= Username_Unfocused;
            Password.Unfocused -= Password_Unfocused;
            PasswordConfirm.Unfocused -= PasswordConfirm_Unfocused;

            ((AccountViewModel)BindingContext).SelectedStore.ExecuteIfPropertyExists<object>("Address", null);

            // A failure in the base disappearing logic is reported rather than thrown, so leaving
            // the page cannot crash the app.
            try
            {
                base.OnDisappearing ();
            }
            catch(System.Exception e)
            {
                Crashes.TrackError(e);
            }
				
		}
		
		/// <summary>
		/// Runs each time the page is shown, not only the first time.
		/// </summary>
		protected override void OnAppearing ()
		{
            try
            {
                // The in-page create and cancel buttons are hidden on every platform except iOS.
                // Elsewhere the page relies on other ways to submit or leave.
                if (Device.RuntimePlatform != Device.iOS)
                {
                ButtonsView.IsVisible = false;
                }

                // The base call runs after the visibility change, inside the same try, so a
                // failure in either one is only reported.
                base.OnAppearing ();
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
            }
        }		
        #endregion
        #region Public Methods

        /// <summary>
        /// Runs when the create button is tapped. As an async void handler its exceptions never
        /// reach the caller, so the submit path catches and reports them itself instead of letting
        /// them end the app.
        /// </summary>
        public async void Create_Clicked(object sender, System.EventArgs e)
        {
            // The checks form one else-if chain, so only the first failing field in form order is
            // flagged per tap: first name, last name, birth date, Rx number, email, username. A
            // later bad field is flagged only after the earlier ones pass. Nickname is optional
            // and never checked. Password and confirmation are not checked here; that is left to
            // the account creation call.
            var valid = false;
            // Check the FirstName
            if (FirstName.Text == null || FirstName.Text.Length == 0)
            {
                // This marks only this field; the toast further down is what tells the user the
                // form was rejected.
                FirstName.RaiseIsValidPropertyName();
                _firstLoad = false;
            }
            else if (LastName.Text == null || LastName.Text.Length == 0)
            {
                LastName.RaiseIsValidPropertyName();
                _firstLoad = false;
            }
            else if (Dob.Text == null || Dob.Text.Length != 10 || Dob.Text.DateTimeParse() is null)
            {
                // The birth date must be exactly 10 characters and parse as a date, matching the
                // mm/dd/yyyy placeholder. For example, "01/02/1990" is 10 characters and passes,
                // while "1/2/1990" is 8 and is rejected before parsing.
                Dob.RaiseIsValidPropertyName();
                _firstLoad = false;
            }
            else if (RxNumber.Text == null || RxNumber.Text.Length == 0)
            {
                RxNumber.RaiseIsValidPropertyName();
                _firstLoad = false;
            }
            else if (Email.Text == null || Email.Text.Length == 0 || !Email.Text.Contains("@"))
            {
                // The only email rule here is a non-empty value containing '@', so "a@" passes.
                // Any stricter check happens outside this page.
                Email.RaiseIsValidPropertyName();
                _firstLoad = false;
            }
            else if (Username.Text == null || Username.Text.Length == 0)
            {
                Username.RaiseIsValidPropertyName();
                _firstLoad = false;
            }
            else
            {
                // Reached only when every required field above has passed.
                valid = true;
            }

            if (valid)
            {
                try
                {
                    ((AccountViewModel)BindingContext).SelectedStore.ExecuteIfPropertyExists<object>("Address", null);

                    // The tap is acknowledged by vibrating before the awaited network call, so the
                    // user gets feedback while it runs.
                    Vibrate();
                    var accountViewModel = BindingContext as AccountViewModel;
                    var accountResult = await accountViewModel.CreateNewAccount();

                    // A false result is shown on the password confirmation field and the user
                    // stays on this page with all input kept. No toast is shown in this case.
                    if (accountResult == false)
                    {
                        PasswordConfirm.RaiseIsValidPropertyName();
                        return;
                    }

                    // The page is popped first and the app is then sent to the front page. This
                    // order takes this page off the stack before the start page is shown.
                    await Navigation.PopAsync();
                    await AppStart.SendToFrontPage();
                }
                catch (System.Exception err)
                {
                    // Any failure during creation or navigation is only reported; the user stays
                    // where the failure left them.
                    Crashes.TrackError(err);
                }
            }
            else
            {
                try
                {
                    // The warning stays up for 5000 ms and uses the error color.
                    Toasters.ShowToast("One Or More Fields Requires Your Attention", 5000, TextColor.Error, true, true);
                }
                catch (System.Exception err)
                {
                    Crashes.TrackError(err);
                }
            }
        }

		public async void Candle_Clicked (object sender, System.EventArgs e)
		{
			await Navigation.PopAsync ();
		}

		#endregion

		#region Layout

		/// <summary>
		/// Builds the whole page in code. The order in which children are added is the order on
		/// screen, top to bottom.
		/// </summary>
		private void InitializeComponent ()
		{
			var formView = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = GetResource<Style> ("FormView")
			};

			TopView = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (0),
				Spacing = 0
			};

			TopView.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_Header1"),
				TextColor = GetResource<Color> ("MainColor1"),
				FontAttributes = FontAttributes.Bold,
				Style = GetResource<Style> ("BaseLabel")
			});

			var headerImage = new Image
			{
				Source = Images.AddPatient,
				HeightRequest = 60,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness (30),
				Aspect = Aspect.AspectFit
			};
			AutomationProperties.SetHelpText (headerImage, LocalText ("AccountLogin_Header"));
			AutomationProperties.SetIsInAccessibleTree (headerImage, true);
			AutomationProperties.SetName (headerImage, LocalText ("AccountLogin_Header"));
			TopView.Children.Add (headerImage);

			TopView.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_Instruction"),
				Style = GetResource<Style> ("BaseLabel")
			});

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
			Nickname.PlaceHolder = LocalText ("Label_Optional");
			personalForm.Children.Add (Nickname);

			Dob = new TextBox ();
			Dob.SetBinding (TextBox.TextProperty, new Binding ("Data.Dob", BindingMode.TwoWay));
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

			TopView.Children.Add (new Label
			{
				Text = LocalText ("CreateAccount_SelectStoreHeader"),
				TextColor = GetResource<Color> ("MainColor1"),
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness (0, 50, 0, 0),
				Style = GetResource<Style> ("BaseLabel")
			});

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

			var loginForm = new StackLayout
			{
				Spacing = 1,
				BackgroundColor = GetResource<Color> ("FormSeparatorColor")
			};

			Username = new TextBox ();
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

			PasswordInstructions = new Label
			{
				BackgroundColor = GetResource<Color> ("FormBackgroundColor"),
				Style = GetResource<Style> ("CreateAccountPasswordRestrictions")
			};
			TopView.Children.Add (PasswordInstructions);

			TopView.Children.Add (new BoxView
			{
				HeightRequest = 25,
				BackgroundColor = GetResource<Color> ("FormBackgroundColor")
			});
			formView.Children.Add (TopView);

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

			var cancelButton = new Button
			{
				Style = GetResource<Style> ("WhiteButton"),
				Text = LocalText ("Btn_Cancel")
			};
			cancelButton.Clicked += Candle_Clicked;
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
			return (string)((IMarkupExtension)new AppText { Text = key }).ProvideValue (null);
		}

		#endregion

	}
}

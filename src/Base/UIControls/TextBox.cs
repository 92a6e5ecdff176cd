using TorvaNia.Base.Services;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// One form row: a caption of LabelTextWidth, a '*' after it when IsRequired, the entry, and
    /// an optional tappable icon at the end. LabelText stays the bare caption, so pages can list
    /// it among the missing fields.
    /// </summary>
    public class TextBox : ContentView
    {
        /// <summary>
        /// TwoWay by default: pages bind it without a mode and read the typed text from the model.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TextBox), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((TextBox)bindable).OnTextChanged((string)newValue));

        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(TextBox), null);

        public static readonly BindableProperty LabelTextColorProperty =
            BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(TextBox), Color.Default);

        /// <summary>
        /// Width of the caption column; -1 lets the caption take its own width.
        /// </summary>
        public static readonly BindableProperty LabelTextWidthProperty =
            BindableProperty.Create(nameof(LabelTextWidth), typeof(double), typeof(TextBox), -1d);

        public static readonly BindableProperty IsRequiredProperty =
            BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(TextBox), false);

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(TextBox), false);

        /// <summary>
        /// Strips, as the user types, the characters that Validator.Instance.NameInput does not
        /// allow in a name.
        /// </summary>
        public static readonly BindableProperty IsNameProperty =
            BindableProperty.Create(nameof(IsName), typeof(bool), typeof(TextBox), false);

        /// <summary>
        /// Masks the entry as "mm/dd/yyyy" with DateMaskBehavior.
        /// </summary>
        public static readonly BindableProperty IsDateProperty =
            BindableProperty.Create(nameof(IsDate), typeof(bool), typeof(TextBox), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if ((bool)newValue)
                    {
                        ((TextBox)bindable).TextEntry.Behaviors.Add(new DateMaskBehavior());
                    }
                });

        /// <summary>
        /// Keeps the digits only, at most ten, and shows a valid number formatted, e.g.
        /// "(555)123-4567", as the pages format a stored one; the pages clean the text before use.
        /// </summary>
        public static readonly BindableProperty IsPhoneNumberProperty =
            BindableProperty.Create(nameof(IsPhoneNumber), typeof(bool), typeof(TextBox), false);

        public static readonly BindableProperty KeyboardTypeProperty =
            BindableProperty.Create(nameof(KeyboardType), typeof(Keyboard), typeof(TextBox), Keyboard.Default);

        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(TextBox), null);

        /// <summary>
        /// Space above the row's content, inside its background; the first row of a group sets 0.
        /// </summary>
        public static readonly BindableProperty TopMarginProperty =
            BindableProperty.Create(nameof(TopMargin), typeof(double), typeof(TextBox), 10d,
                propertyChanged: (bindable, oldValue, newValue) => ((TextBox)bindable).Padding = new Thickness(0, (double)newValue, 0, 0));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public Color LabelTextColor
        {
            get => (Color)GetValue(LabelTextColorProperty);
            set => SetValue(LabelTextColorProperty, value);
        }

        public double LabelTextWidth
        {
            get => (double)GetValue(LabelTextWidthProperty);
            set => SetValue(LabelTextWidthProperty, value);
        }

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public bool IsName
        {
            get => (bool)GetValue(IsNameProperty);
            set => SetValue(IsNameProperty, value);
        }

        public bool IsDate
        {
            get => (bool)GetValue(IsDateProperty);
            set => SetValue(IsDateProperty, value);
        }

        public bool IsPhoneNumber
        {
            get => (bool)GetValue(IsPhoneNumberProperty);
            set => SetValue(IsPhoneNumberProperty, value);
        }

        public Keyboard KeyboardType
        {
            get => (Keyboard)GetValue(KeyboardTypeProperty);
            set => SetValue(KeyboardTypeProperty, value);
        }

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        public double TopMargin
        {
            get => (double)GetValue(TopMarginProperty);
            set => SetValue(TopMarginProperty, value);
        }

        /// <summary>
        /// Shows the scanner icon at the end of the row.
        /// </summary>
        public bool HasTappedIcon
        {
            get => Icon.IsVisible;
            set => Icon.IsVisible = value;
        }

        /// <summary>
        /// Runs when the icon is tapped.
        /// </summary>
        public Command IconTapCommand
        {
            get => (Command)IconTap.Command;
            set => IconTap.Command = value;
        }

        private readonly Entry TextEntry;
        private readonly Image Icon;
        private readonly TapGestureRecognizer IconTap;
        private bool ApplyingText;

        public TextBox()
        {
            var label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["BaseLabel"]
            };
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(LabelTextColor), source: this));

            var requiredMark = new Label
            {
                Text = "*",
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["RequiredLabel"]
            };
            requiredMark.SetBinding(IsVisibleProperty, new Binding(nameof(IsRequired), source: this));

            var caption = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 2,
                Children = { label, requiredMark }
            };
            caption.SetBinding(WidthRequestProperty, new Binding(nameof(LabelTextWidth), source: this));

            TextEntry = new EntryWithPadding
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["BaseEntry"]
            };
            TextEntry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
            TextEntry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(KeyboardType), source: this));
            TextEntry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(PlaceHolder), source: this));
            TextEntry.TextChanged += OnEntryTextChanged;

            IconTap = new TapGestureRecognizer();
            Icon = new Image
            {
                Source = Images.Barcode,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            Icon.GestureRecognizers.Add(IconTap);

            Padding = new Thickness(0, TopMargin, 0, 0);
            BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"];
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { caption, TextEntry, Icon }
            };
        }

        /// <summary>
        /// Text set from outside goes into the entry, whose cleaning and mask may rewrite it in
        /// several nested steps; only the entry's final text is taken back. Passing each step back
        /// as it happens would replay stale steps into the entry without end.
        /// </summary>
        private void OnTextChanged(string text)
        {
            if (TextEntry.Text == text)
            {
                return;
            }
            ApplyingText = true;
            TextEntry.Text = text;
            ApplyingText = false;
            Text = TextEntry.Text;
        }

        /// <summary>
        /// Assigning the cleaned text raises TextChanged again; that pass finds nothing to change.
        /// </summary>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if (text != null && IsName)
            {
                TextEntry.Text = Validator.Instance.NameInput.Clean(text);
            }
            else if (text != null && IsPhoneNumber)
            {
                var phone = Validator.Instance.PhoneNumber;
                var digits = phone.Clean(text);
                if (digits.Length > phone.DefaultMaxLength)
                {
                    digits = digits.Substring(0, phone.DefaultMaxLength);
                }
                TextEntry.Text = phone.IsValid(digits) ? phone.Format(digits) : digits;
            }

            if (!ApplyingText)
            {
                Text = TextEntry.Text;
            }
        }
    }
}

using System;
using System.Linq;
using TorvaNia.Base.i18n;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// One Rx number row of the refill page: the entry, a '*' when required, and a Delete button
    /// shown while the box holds text. The page adds and removes these boxes in its container.
    /// </summary>
    public class RxTextBox : ContentView
    {
        public delegate void EntryTextCompletedEventHandler(RxTextBox source, EventArgs args);

        /// <summary>
        /// Raised when the user completes the entry (the keyboard's done key).
        /// </summary>
        public event EntryTextCompletedEventHandler EntryTextCompleted;

        public string Text
        {
            get => RxEntry.Text;
            set => RxEntry.Text = value;
        }

        /// <summary>
        /// How the number got here (1 typed, 2 scanned); carried for the page, not shown.
        /// </summary>
        public int RxEntryMethod { get; set; }

        public bool IsRequired
        {
            get => RequiredMark.IsVisible;
            set => RequiredMark.IsVisible = value;
        }

        /// <summary>
        /// The store the number came from; carried for the page, not shown.
        /// </summary>
        public string CompanyStoreID { get; set; }

        private readonly Entry RxEntry;
        private readonly Label RequiredMark;

        public RxTextBox()
        {
            RxEntry = new EntryWithPadding
            {
                Keyboard = Keyboard.Numeric,
                Placeholder = AppResources.Get("Label_RxNumber"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["BaseEntry"]
            };
            RxEntry.Completed += (s, e) => EntryTextCompleted?.Invoke(this, EventArgs.Empty);

            RequiredMark = new Label
            {
                Text = "*",
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Style = (Style)Application.Current.Resources["RequiredLabel"]
            };

            var deleteButton = new Button
            {
                Text = "Delete",
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["RxTextBoxDeleteTextColor"],
                BackgroundColor = (Color)Application.Current.Resources["RxTextBoxDeleteBackgroundColor"]
            };
            deleteButton.Clicked += Delete_Clicked;
            RxEntry.TextChanged += (s, e) => deleteButton.IsVisible = !string.IsNullOrEmpty(e.NewTextValue);

            BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"];
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { RxEntry, RequiredMark, deleteButton }
            };
        }

        /// <summary>
        /// Removes this box from its layout. The last box of the layout is only emptied: the page
        /// keeps it for the next number and makes it visible again whenever a box is removed.
        /// </summary>
        private void Delete_Clicked(object sender, EventArgs e)
        {
            var layout = Parent as Layout<View>;
            if (layout == null || layout.Children.OfType<RxTextBox>().Last() == this)
            {
                Text = string.Empty;
                return;
            }
            layout.Children.Remove(this);
        }
    }
}

/*
 * Builds a bottom bar of two side-by-side buttons and reports their taps as LeftButtonClicked and
 * RightButtonClicked events. LoadButtonsView lays out a two-column grid with a thin line across
 * the top row and the buttons in a 60-unit second row, taking colours and style from application
 * resources. The parameterless constructor builds only the XAML part, so LoadButtonsView must run
 * before LeftButton, RightButton or ViewHeight hold values.
 */
using System;
using TorvaNia.Base.Models;
using Xamarin.Forms;
using Screen = TorvaNia.Base.Services.Screen;

namespace TorvaNia.Base.UIControls
{
    public partial class BottomButtonsView
    {
        /// <summary>
        /// Kept from the last LoadButtonsView call; only its Button1Text and Button2Text are read,
        /// for the left and right labels.
        /// </summary>
        TabbedButtonsModel ButtonsInfo;
        public BottomButtonsView()
        {
            InitializeComponent();
        }

        public BottomButtonsView(TabbedButtonsModel buttonsInfo)
        {
            InitializeComponent();
            LoadButtonsView(buttonsInfo);
        }

        public Button LeftButton { get; set; }

        public Button RightButton { get; set; }

        public double ViewHeight { get; set; }

        public void LoadButtonsView(TabbedButtonsModel buttonsInfo)
        {
            ButtonsInfo = buttonsInfo;
            // Math.Round uses banker's rounding by default: a screen width of 375 gives 187.5,
            // rounded to 188 per column, so the two columns total 376 and can differ from the
            // screen width by one.
            var columnWidth = Math.Round(Screen.Width / 2);
            var layout = new Grid
            {
                ColumnDefinitions = {new ColumnDefinition {Width = new GridLength(columnWidth)}, new ColumnDefinition {Width = new GridLength(columnWidth)}},
                RowDefinitions = {new RowDefinition {Height = new GridLength(1)}, new RowDefinition {Height = new GridLength(60)}},
                BackgroundColor = Color.White
            };

            // Summed from the row definitions, 1 + 60 = 61, so it follows any change to those
            // heights; button margins sit inside the second row and add nothing.
            ViewHeight = layout.RowDefinitions[0].Height.Value + layout.RowDefinitions[1].Height.Value;
            // Zero spacing keeps the top line directly on the button row and the columns touching;
            // any row spacing would make the grid taller than ViewHeight.
            layout.RowSpacing = 0;
            layout.ColumnSpacing = 0;

            //margin for the buttons
            const double margin = 5;

            //Top line
            var boxView = new BoxView
            {
                BackgroundColor = (Color) Application.Current.Resources["TabButtonOnColor"],
                HeightRequest = 1
            };
            layout.Children.Add(boxView, 0, 0);
            // Spanning both columns makes the line run the full width of the bar.
            Grid.SetColumnSpan(boxView, 2);

            //Left Button
            LeftButton = new Button
            {
                Text = ButtonsInfo.Button1Text,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 25,
                TextColor = (Color) Application.Current.Resources["TabButtonLabelOffColor"],
                BackgroundColor = (Color) Application.Current.Resources["TabButtonOffColor"],
                BorderColor = (Color) Application.Current.Resources["TabButtonOnColor"],
                WidthRequest = columnWidth,
                Margin = new Thickness(margin),
                Style = (Style) Application.Current.Resources["BaseButton"]
            };
            layout.Children.Add(LeftButton, 0, 1);

            //Right Button

            RightButton = new Button
            {
                Text = ButtonsInfo.Button2Text,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 25,
                TextColor = (Color) Application.Current.Resources["TabButtonLabelOnColor"],
                BackgroundColor = (Color) Application.Current.Resources["TabButtonOnColor"],
                BorderColor = (Color) Application.Current.Resources["TabButtonOnColor"],
                WidthRequest = columnWidth,
                Margin = new Thickness(margin),
                Style = (Style) Application.Current.Resources["BaseButton"]
            };
            layout.Children.Add(RightButton, 1, 1);

            // Taps are routed through the protected virtual On methods so a subclass can change
            // what a tap raises; each LoadButtonsView call creates new buttons with their own
            // handlers.
            LeftButton.Clicked += (s, e) => { OnLeftButtonClicked(); };
            RightButton.Clicked += (s, e) => { OnRightButtonClicked(); };

            // Replacing Content drops any grid built by an earlier call, along with its buttons.
            Content = layout;
        }

        public delegate void RightButtonClickedEventHandler(object source, EventArgs args);

        public event RightButtonClickedEventHandler RightButtonClicked;

        protected virtual void OnRightButtonClicked()
        {
            // With no subscribers this does nothing; the sender passed is this view, not the
            // tapped Button.
            RightButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        public delegate void LeftButtonClickedEventHandler(object source, EventArgs args);

        public event LeftButtonClickedEventHandler LeftButtonClicked;

        protected virtual void OnLeftButtonClicked()
        {
            LeftButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

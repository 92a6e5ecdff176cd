/*
 * Builds a two-tab toggle bar whose selected tab is shown only through colors and logos; nothing
 * stores which tab is active. The constructor shows an empty placeholder, so LoadButtonsView must
 * be called before the bar appears. That method splits the screen width into two equal absolute
 * columns and builds each tab with BuildTabButton: a Frame wrapping a StackLayout that holds an
 * image and a label. It then adds a tap recognizer to each inner layout. A tap restyles both tabs
 * from application resource colors, the tapped one to On and the other to Off, then raises
 * Button1Clicked or Button2Clicked.
 */
using System;

using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    public class TabbedButtonsView : ContentView
    {
        /// <summary>
        /// Keys into Application.Current.Resources, each expected to hold a Color. BuildTabButton
        /// rebuilds the same keys by string formatting, so renaming one here also means changing
        /// that pattern.
        /// </summary>
        private const string ON_COLOR_LABEL = "TabButtonLabelOnColor";
        private const string OFF_COLOR_LABEL = "TabButtonLabelOffColor";
        private const string ON_COLOR = "TabButtonOnColor";
        private const string OFF_COLOR = "TabButtonOffColor";

        /// <summary>
        /// Stays 0 until LoadButtonsView sets it to 61, the 1-unit top row plus the 60-unit button
        /// row.
        /// </summary>
        public double ViewHeight { get; set; }

        // buttons container
        private StackLayout ButtonLeft;
        private StackLayout ButtonRight;
        // button components
        private Image ButtonLeftImage;
        private Image ButtonRightImage;
        private Label ButtonLeftText;
        private Label ButtonRightText;
        private Frame ButtonLeftFrame;
        private Frame ButtonRightFrame;

        /// <summary>
        /// Kept so the tap handlers can read the On and Off logos of the model from the latest
        /// LoadButtonsView call.
        /// </summary>
        private TabbedButtonsModel ButtonsInfo;

        public TabbedButtonsView()
        {
            Content = new BoxView();
        }

        public void LoadButtonsView(TabbedButtonsModel buttonsInfo)
        {
            ButtonsInfo = buttonsInfo;

            // For example, a Screen.Width of 375 gives 187.5, which Math.Round's default to-even
            // rounding turns into 188, so the two columns total 376.
            double buttonWidth = Math.Round((Screen.Width / 2), 0);
            // main container
            Grid mainContainer = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(buttonWidth, GridUnitType.Absolute)},
                    new ColumnDefinition{Width = new GridLength(buttonWidth, GridUnitType.Absolute)}
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Absolute)},
                    new RowDefinition{Height = new GridLength(60, GridUnitType.Absolute) }
                }
            };
            // Must match the two row heights defined above (1 + 60).
            ViewHeight = 61;

            // middle border
            BoxView middleBorder = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources[ON_COLOR_LABEL],
            };
            // Spans columns 0 to 2 (both columns) of row 1, the button row. It is added before the
            // frames, so the frames are drawn over it.
            mainContainer.Children.Add(middleBorder, 0,2, 1,2);

            // The left tab starts with its On logo and the right with its Off logo. This must
            // agree with the isOn flags passed to BuildTabButton below.
            ButtonLeftImage = new Image { Source = buttonsInfo.Button1LogoOn };
            ButtonRightImage = new Image { Source = buttonsInfo.Button2LogoOff };
            ButtonLeft = new StackLayout();
            ButtonRight = new StackLayout();
            ButtonLeftText = new Label();
            ButtonRightText = new Label();
            ButtonLeftFrame = new Frame();
            ButtonRightFrame = new Frame();

            BuildTabButton(buttonWidth, ButtonLeft, ButtonLeftImage, ButtonLeftText, ButtonLeftFrame, ButtonsInfo.Button1Text, true);
            BuildTabButton(buttonWidth, ButtonRight, ButtonRightImage, ButtonRightText, ButtonRightFrame, ButtonsInfo.Button2Text, false);

            mainContainer.Children.Add(ButtonLeftFrame, 0, 1);
            mainContainer.Children.Add(ButtonRightFrame, 1, 1);

            var ButtonLeftSwitch = new TapGestureRecognizer();
            ButtonLeftSwitch.Tapped += (s, e) =>
            {
                ButtonLeftImage.Source = ButtonsInfo.Button1LogoOn;
                ButtonLeftText.TextColor = (Color)Application.Current.Resources[ON_COLOR_LABEL];
                ButtonLeft.BackgroundColor = (Color)Application.Current.Resources[ON_COLOR];
                // The chained assignment gives the left frame the On color for both background and
                // border. In both tap handlers every frame border uses ON_COLOR, so only
                // backgrounds, label colors and logos distinguish the states.
                ButtonLeftFrame.BackgroundColor = ButtonLeftFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];
                ButtonRightImage.Source = ButtonsInfo.Button2LogoOff;
                ButtonRightText.TextColor = (Color)Application.Current.Resources[OFF_COLOR_LABEL];
                ButtonRight.BackgroundColor = (Color)Application.Current.Resources[OFF_COLOR];
                ButtonRightFrame.BackgroundColor = (Color)Application.Current.Resources[OFF_COLOR];
                ButtonRightFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];
                // Raised after restyling, on every tap, even if this tab was already selected.
                OnButton1Clicked();
            };
            ButtonLeft.GestureRecognizers.Add(ButtonLeftSwitch);

            var ButtonRightSwitch = new TapGestureRecognizer();
            ButtonRightSwitch.Tapped += (s, e) =>
            {
                ButtonRightImage.Source = ButtonsInfo.Button2LogoOn;
                ButtonRightText.TextColor = (Color)Application.Current.Resources[ON_COLOR_LABEL];
                ButtonRight.BackgroundColor = (Color)Application.Current.Resources[ON_COLOR];
                ButtonRightFrame.BackgroundColor = (Color)Application.Current.Resources[ON_COLOR];
                ButtonRightFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];
                ButtonLeftImage.Source = ButtonsInfo.Button1LogoOff;
                ButtonLeftText.TextColor = (Color)Application.Current.Resources[OFF_COLOR_LABEL];
                ButtonLeft.BackgroundColor = (Color)Application.Current.Resources[OFF_COLOR];
                ButtonLeftFrame.BackgroundColor = (Color)Application.Current.Resources[OFF_COLOR];
                ButtonLeftFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];
                // Mirrors the left handler with the sides swapped.
                OnButton2Clicked();
            };
            ButtonRight.GestureRecognizers.Add(ButtonRightSwitch);

            Content = mainContainer;
        }

        /// <summary>
        /// isOn selects "On" or "Off" to build the resource keys. For example, true yields
        /// "TabButtonOnColor" and "TabButtonLabelOnColor", the same values as ON_COLOR and
        /// ON_COLOR_LABEL. The result nests the frame, the passed layout, a centered horizontal
        /// stack, then the image and label.
        /// </summary>
        private void BuildTabButton(
            double buttonWidth,
            StackLayout ButtonLayout, 
            Image ButtonImage, 
            Label ButtonLabel, 
            Frame ButtonFrame, 
            string buttonText, 
            bool isOn)
        {
            string styleLabel = isOn ? "On" : "Off";
            string styleColor = $"TabButton{styleLabel}Color";
            string styleLabelColor = $"TabButtonLabel{styleLabel}Color";

            // button frame
            ButtonFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];
            // Frame and layout share the background, so the state color fills the whole tab,
            // including the 2-unit padding.
            ButtonFrame.BackgroundColor = (Color)Application.Current.Resources[styleColor];
            ButtonFrame.Padding = new Thickness(2);
            ButtonFrame.CornerRadius = 0;
            ButtonFrame.HasShadow = false;

            // button
            ButtonLayout.HorizontalOptions = LayoutOptions.Fill;
            ButtonLayout.VerticalOptions = LayoutOptions.Fill;
            ButtonLayout.BackgroundColor = (Color)Application.Current.Resources[styleColor];
            ButtonLayout.WidthRequest = buttonWidth;
            // The tappable layout, not the label, carries the accessible name and is placed in the
            // accessibility tree.
            ButtonLayout.SetValue(AutomationProperties.NameProperty, buttonText);
            ButtonLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            ButtonFrame.Content = ButtonLayout;

            ButtonFrame.RaiseChild(ButtonLayout);

            // button content
            StackLayout buttonContent = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            ButtonLayout.Children.Add(buttonContent);

            // button image
            ButtonImage.VerticalOptions = LayoutOptions.Center;
            // Fixes the logo height so both tabs line up whatever the image size.
            ButtonImage.HeightRequest = 25;
            buttonContent.Children.Add(ButtonImage);

            // button label
            ButtonLabel.Text = buttonText;
            ButtonLabel.VerticalOptions = LayoutOptions.Center;
            ButtonLabel.TextColor = (Color)Application.Current.Resources[styleLabelColor];
            // The Style is applied after TextColor. A locally set value outranks style setters, so
            // the On/Off label color is not overridden.
            ButtonLabel.Style = (Style)Application.Current.Resources["BaseLabel"];
            buttonContent.Children.Add(ButtonLabel);
        }

        public delegate void Button2ClickedEventHandler(object source, EventArgs args);
        public event Button2ClickedEventHandler Button2Clicked;
        /// <summary>
        /// Virtual so subclasses can hook the event. The null-conditional call skips raising when
        /// no handler is attached.
        /// </summary>
        protected virtual void OnButton2Clicked()
        {
            Button2Clicked?.Invoke(this, EventArgs.Empty);
        }

        public delegate void Button1ClickedEventHandler(object source, EventArgs args);
        public event Button1ClickedEventHandler Button1Clicked;
        /// <summary>
        /// Raised by the left tab's tap handler after both tabs are restyled.
        /// </summary>
        protected virtual void OnButton1Clicked()
        {
            Button1Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

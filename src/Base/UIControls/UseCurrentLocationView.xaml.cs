/*
 * Builds a tappable "use my current location" row: a white three-column grid holding a location
 * icon, a centered label and a right arrow, set between two one-unit separator lines in a vertical
 * stack. The constructor stores the caller's tap recognizer before building, and the builder
 * attaches it to the outer stack, so the caller's handler runs on a tap. Colors and the label
 * style are looked up by key in the application's resources.
 */
using Xamarin.Forms;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.UIControls
{
    public partial class UseCurrentLocationView : ContentView
    {
        TapGestureRecognizer TappedGesture;
        public UseCurrentLocationView(TapGestureRecognizer tappedGesture)
        {
            // Stored before the build, because GetCurrentLocationView reads this field when it
            // attaches the gesture.
            TappedGesture = tappedGesture;

            InitializeComponent();

            // Replaces any content that InitializeComponent set with the stack built in code.
            Content = GetCurrentLocationView();
        }

        public StackLayout GetCurrentLocationView()
        {
            // Two fixed 50-unit side columns hold the icons, and the star column takes all
            // remaining width for the label, in a single 30-unit row.
            var gridCurrentLocation = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) }
                },
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) }
                },
                BackgroundColor = Color.White
            };

            var imgCurrentLocation = new Image
            {
                Source = Images.CurrentLocation,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(25, 0, 0, 0)
            };

            gridCurrentLocation.Children.Add(imgCurrentLocation, 0, 0);

            var lblCurrentLocation = new Label
            {
                Text = "Use my current location",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["CurrentLocationLabelStyle"]
            };

            gridCurrentLocation.Children.Add(lblCurrentLocation, 1, 0);

            var imgArrowCurrentLocation = new Image
            {
                Source = Images.ArrowRight,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 25, 0)
            };

            gridCurrentLocation.Children.Add(imgArrowCurrentLocation, 2, 0);


            // Exposes the grid to assistive technology with the same text as the visible label.
            gridCurrentLocation.SetValue(AutomationProperties.HelpTextProperty, "Use my current location");
            gridCurrentLocation.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            var slCurrentLocation = new StackLayout
            {
                Spacing = 20,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new StackLayout { HeightRequest = 1, BackgroundColor = (Color)Application.Current.Resources["FormSeparator"] }

                }
            };

            slCurrentLocation.Children.Add(gridCurrentLocation);

            slCurrentLocation.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = (Color)Application.Current.Resources["FormSeparator"] });

            // Added to the outer stack rather than the grid, so taps on the separators and spacing
            // also reach the handler.
            slCurrentLocation.GestureRecognizers.Add(TappedGesture);

            return slCurrentLocation;
        }
    }
}

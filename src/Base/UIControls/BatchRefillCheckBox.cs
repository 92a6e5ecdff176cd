using System;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls.BatchRefillCheckBoxConverter;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// The refill check box at the side of a prescription card: a separator line, then the
    /// RefillCheckboxOn/Off image on a background that BackgroundColorConverter colours while
    /// checked. A tap toggles Checked.
    /// </summary>
    public class BatchRefillCheckBox : ContentView
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(BatchRefillCheckBox), false,
                propertyChanged: (bindable, oldValue, newValue) => ((BatchRefillCheckBox)bindable).OnCheckedChanged());

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        /// <summary>
        /// Raised whenever Checked changes, also when code sets it: the prescription list relies on
        /// this when it reverts a box.
        /// </summary>
        public event EventHandler ValueChanged;

        private readonly Image CheckImage;

        public BatchRefillCheckBox()
        {
            CheckImage = new Image
            {
                Source = Images.RefillCheckboxOff,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var separator = new BoxView
            {
                WidthRequest = 1,
                Color = (Color)Application.Current.Resources["PrescriptionRefillCheckBoxSeparator"]
            };

            SetBinding(BackgroundColorProperty, new Binding(nameof(Checked), source: this, converter: new BackgroundColorConverter()));

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Checked = !Checked;
            GestureRecognizers.Add(tap);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { separator, CheckImage }
            };
        }

        private void OnCheckedChanged()
        {
            CheckImage.Source = Checked ? Images.RefillCheckboxOn : Images.RefillCheckboxOff;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

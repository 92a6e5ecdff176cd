using System;
using TorvaNia.Base.Services;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A check box drawn with the CheckboxOn/Off images; a tap toggles Checked.
    /// </summary>
    public class CheckBox : ContentView
    {
        /// <summary>
        /// TwoWay by default, so a bound model gets the tapped value back.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).OnCheckedChanged());

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        /// <summary>
        /// Raised when a tap changes Checked; code and bindings that set Checked don't raise it.
        /// </summary>
        public event EventHandler ValueChanged;

        private readonly Image CheckImage;

        public CheckBox()
        {
            CheckImage = new Image
            {
                Source = Images.CheckboxOff,
                HeightRequest = 25,
                WidthRequest = 25
            };

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                Checked = !Checked;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            };
            GestureRecognizers.Add(tap);

            Content = CheckImage;
        }

        private void OnCheckedChanged()
        {
            CheckImage.Source = Checked ? Images.CheckboxOn : Images.CheckboxOff;
        }
    }
}

/*
 * Draws a row of page-indicator dots and rebuilds every dot from scratch whenever ItemsSource or
 * SelectedItem is set. The two colour properties only decide, at rebuild time, whether the dots
 * are images or buttons.
 */
using System.Collections;
using TorvaNia.Base.Services;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// One dot per item of ItemsSource, the dot of SelectedItem filled. Without a DotColor the dots
    /// are the PipEmpty / PipFull images; with one they are SliceDotStyle circles bordered in
    /// DotColor, filled with DotColor when selected and DotBackgroundColor otherwise.
    /// </summary>
    public class SliceDotView : ContentView
    {
        /// <summary>
        /// Both bindable properties share one change callback, so either change redraws the whole
        /// row.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SliceDotView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SliceDotView)bindable).BuildDots());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SliceDotView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SliceDotView)bindable).BuildDots());

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// A plain property, not bindable: setting it redraws nothing until the next ItemsSource or
        /// SelectedItem change, so set it before those.
        /// </summary>
        public Color DotColor { get; set; } = Color.Default;

        public Color DotBackgroundColor { get; set; } = Color.Default;

        private readonly StackLayout dots = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 5
        };

        public SliceDotView()
        {
            Content = dots;
        }

        private void BuildDots()
        {
            // Old dots are removed first, so a null ItemsSource leaves an empty row.
            dots.Children.Clear();
            if (ItemsSource == null)
                return;

            foreach (var item in ItemsSource)
            {
                // Static object.Equals is used, so a null SelectedItem fills no dot unless an item
                // is itself null, and matching relies on the item's own Equals.
                bool isSelected = Equals(item, SelectedItem);
                // Color.Default marks the colour as unset; any explicit colour switches to button
                // dots.
                if (DotColor == Color.Default)
                {
                    dots.Children.Add(new Image { Source = isSelected ? Images.HomeBanner_PipFull : Images.HomeBanner_PipEmpty });
                }
                else
                {
                    // The SliceDotStyle lookup throws if the application resources lack that key.
                    dots.Children.Add(new Button
                    {
                        Style = (Style)Application.Current.Resources["SliceDotStyle"],
                        BorderColor = DotColor,
                        BackgroundColor = isSelected ? DotColor : DotBackgroundColor
                    });
                }
            }
        }
    }
}

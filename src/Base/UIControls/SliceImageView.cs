using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// Shows the selected item of ItemsSource through ItemTemplate. A left swipe selects the next
    /// item and a right swipe the previous one, wrapping at either end.
    /// </summary>
    public class SliceImageView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SliceImageView), null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SliceImageView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SliceImageView)bindable).ShowSelectedItem());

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
        /// Builds the view of the selected item; its BindingContext is the item.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        public SliceImageView()
        {
            var next = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            next.Swiped += (s, e) => MoveBy(1);
            GestureRecognizers.Add(next);

            var previous = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            previous.Swiped += (s, e) => MoveBy(-1);
            GestureRecognizers.Add(previous);
        }

        private void MoveBy(int step)
        {
            var items = ItemsSource?.Cast<object>().ToList();
            if (items == null || items.Count == 0)
                return;

            // With no item selected, or one no longer in the list, a swipe selects the first item.
            int index = items.IndexOf(SelectedItem);
            SelectedItem = index < 0 ? items[0] : items[(index + step + items.Count) % items.Count];
        }

        private void ShowSelectedItem()
        {
            if (SelectedItem == null || ItemTemplate == null)
            {
                Content = null;
                return;
            }

            var view = (View)ItemTemplate.CreateContent();
            view.BindingContext = SelectedItem;
            Content = view;
        }
    }
}

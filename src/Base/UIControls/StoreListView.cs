using System;
using System.Linq;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// The store rows under the StoreList column header (Miles | Address | Features): distance,
    /// address and the icons of the store's filters. A tap opens the store's details. Only the
    /// stores that have every checked filter are shown.
    /// </summary>
    public class StoreListView : ScrollView
    {
        private readonly CompanyStore[] stores;

        /// <summary>
        /// The row of stores[i] is Children[i].
        /// </summary>
        private readonly StackLayout rows = new StackLayout { Spacing = 0 };

        public StoreListView(StoreLocatorModel data, CompanyStore[] stores, string[] checkedFilterNamesLowercase)
        {
            this.stores = stores;
            VerticalOptions = LayoutOptions.FillAndExpand;

            foreach (var store in stores)
            {
                rows.Children.Add(GetStoreRow(data, store));
            }
            Content = rows;

            UpdateStoreFilters(checkedFilterNamesLowercase);
        }

        public void UpdateStoreFilters(string[] checkedFilterNamesLowercase)
        {
            for (int i = 0; i < stores.Length; i++)
            {
                rows.Children[i].IsVisible = HasFilters(stores[i], checkedFilterNamesLowercase);
            }
        }

        /// <summary>
        /// The store's filter names from its lower-case, comma separated vcFilters.
        /// </summary>
        internal static string[] GetStoreFilters(CompanyStore store)
        {
            return (store.vcFilters ?? "").Split(',').Select(f => f.Trim()).ToArray();
        }

        /// <summary>
        /// True when the store has every checked filter, so with none checked every store shows.
        /// </summary>
        internal static bool HasFilters(CompanyStore store, string[] checkedFilterNamesLowercase)
        {
            var storeFilters = GetStoreFilters(store);
            return checkedFilterNamesLowercase.All(f => storeFilters.Contains(f));
        }

        /// <summary>
        /// Selects the store and opens its details, for a row or a map pin.
        /// </summary>
        internal static void ShowStore(StoreLocatorModel data, CompanyStore store)
        {
            data.currentSelectedStore = store;
            StoreLocatorController.ShowStoreDetail(data);
        }

        private View GetStoreRow(StoreLocatorModel data, CompanyStore store)
        {
            // The columns match the header grid built by StoreList: 60 | * | 50 | 20.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
                },
                Padding = new Thickness(0, 10, 0, 0),
                RowSpacing = 10,
                BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"]
            };

            grid.Children.Add(new Label
            {
                Text = store.fDistance.HasValue ? store.fDistance.Value.ToString("0.0") : "",
                Style = (Style)Application.Current.Resources["StoreListItemMilesLabelStyle"]
            }, 0, 0);

            string address = string.Format("{0}{1}{2}, {3} {4}", store.nvcAddress1, Environment.NewLine, store.nvcCity, store.nvcState, store.vcZip);
            grid.Children.Add(new Label
            {
                Text = address,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"]
            }, 1, 0);

            // One icon per configured filter the store has, except those marked HideDisplay.
            var storeFilters = GetStoreFilters(store);
            var icons = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2, VerticalOptions = LayoutOptions.Center };
            foreach (var filter in StoreLocatorController.GetFilters())
            {
                if (!filter.HideDisplay && storeFilters.Contains(filter.Name.ToLower()))
                {
                    icons.Children.Add(new Image
                    {
                        Source = filter.Icon,
                        Style = (Style)Application.Current.Resources["StoreListItemImageStyle"]
                    });
                }
            }
            grid.Children.Add(icons, 2, 0);

            grid.Children.Add(new Image
            {
                Source = Images.ArrowRight,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["StoreListRightArrowImageStyle"]
            }, 3, 0);

            grid.Children.Add(new BoxView { BackgroundColor = (Color)Application.Current.Resources["FormSeparator"] }, 0, 4, 1, 2);

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => ShowStore(data, store);
            grid.GestureRecognizers.Add(tap);

            grid.SetValue(AutomationProperties.NameProperty, address);
            grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            return grid;
        }
    }
}

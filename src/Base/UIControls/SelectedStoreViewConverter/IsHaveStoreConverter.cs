using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.SelectedStoreViewConverter
{
    /// <summary>
    /// True when a store is chosen. The views' default Store is an empty CompanyStore, not null,
    /// so the store id decides.
    /// </summary>
    class IsHaveStoreConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var store = value as CompanyStore;
            return store != null && store.iStoreID != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.SelectedStoreViewConverter
{
    /// <summary>
    /// True while no store is chosen: null or the empty default CompanyStore (store id 0).
    /// </summary>
    class IsNoStoreConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var store = value as CompanyStore;
            return store == null || store.iStoreID == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

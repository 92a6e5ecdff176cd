using System;
using System.Globalization;
using System.Linq;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.SelectedStoreViewConverter
{
    /// <summary>
    /// The chosen store as the card shows it: name, street lines, then "City, ST 12345", one per
    /// line. Empty while no store is chosen (null, or the empty default with store id 0).
    /// </summary>
    class StoreToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var store = value as CompanyStore;
            if (store == null || store.iStoreID == 0)
            {
                return string.Empty;
            }

            var lines = new[]
            {
                store.nvcStoreName,
                store.nvcAddress1,
                store.nvcAddress2,
                SafeConvert.FormatCityStateZip(store.nvcCity, store.nvcState, store.vcZip)
            };
            return string.Join("\n", lines.Where(line => !string.IsNullOrWhiteSpace(line)).Select(line => line.Trim()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

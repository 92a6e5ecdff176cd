/*
 * Stateless one-way converter; the formatting of the row's quantity lives wholly in
 * PrescriptionHistoryConverter, which it calls.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter
{
    /// <summary>
    /// The history item's quantity, from PrescriptionHistoryConverter.ConvertQuantity.
    /// </summary>
    class QuantityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a PatientProfileHistory or null gets through the cast; other types throw
            // InvalidCastException.
            return PrescriptionHistoryConverter.ConvertQuantity((PatientProfileHistory)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

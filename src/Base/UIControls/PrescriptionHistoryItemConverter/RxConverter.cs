/*
 * Stateless one-way converter that forwards the bound history row to PrescriptionHistoryConverter
 * for its display text.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter
{
    /// <summary>
    /// The history item's Rx number, from PrescriptionHistoryConverter.ConvertRx.
    /// </summary>
    class RxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws InvalidCastException for any bound value other than a
            // PatientProfileHistory or null.
            return PrescriptionHistoryConverter.ConvertRx((PatientProfileHistory)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

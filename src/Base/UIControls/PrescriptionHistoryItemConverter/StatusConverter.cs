/*
 * Stateless one-way converter that passes the bound history row to PrescriptionHistoryConverter
 * and shows the text it returns.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter
{
    /// <summary>
    /// The history item's status, from PrescriptionHistoryConverter.ConvertStatus.
    /// </summary>
    class StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any bound value other than a PatientProfileHistory or null makes this cast throw
            // InvalidCastException.
            return PrescriptionHistoryConverter.ConvertStatus((PatientProfileHistory)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

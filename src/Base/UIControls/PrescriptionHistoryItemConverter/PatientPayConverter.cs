/*
 * Stateless display converter: the binding passes in the history row, and
 * PrescriptionHistoryConverter produces the currency text.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter
{
    /// <summary>
    /// The history item's patient pay as currency, from PrescriptionHistoryConverter.ConvertPatientPay.
    /// </summary>
    class PatientPayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bound value that is neither null nor a PatientProfileHistory throws
            // InvalidCastException at this cast.
            return PrescriptionHistoryConverter.ConvertPatientPay((PatientProfileHistory)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

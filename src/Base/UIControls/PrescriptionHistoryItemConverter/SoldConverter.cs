/*
 * Stateless one-way converter; the bound history row goes straight to
 * PrescriptionHistoryConverter, which formats the date.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter
{
    /// <summary>
    /// The history item's last sold short date, from PrescriptionHistoryConverter.ConvertSold.
    /// </summary>
    class SoldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Requires a PatientProfileHistory or null; a value of any other type throws
            // InvalidCastException here.
            return PrescriptionHistoryConverter.ConvertSold((PatientProfileHistory)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

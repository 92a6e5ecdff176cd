/*
 * A stateless one-way converter that hands each bound history row to PrescriptionHistoryConverter,
 * which does the formatting.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter
{
    /// <summary>
    /// The history item's drug name, from PrescriptionHistoryConverter.ConvertName.
    /// </summary>
    class DrugNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast requires a PatientProfileHistory or null; a different bound type throws
            // InvalidCastException when the binding runs.
            return PrescriptionHistoryConverter.ConvertName((PatientProfileHistory)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

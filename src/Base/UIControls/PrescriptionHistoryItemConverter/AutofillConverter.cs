/*
 * A stateless binding converter: Xamarin.Forms calls Convert with the row's bound object, and the
 * shared PrescriptionHistoryConverter does all the formatting.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter
{
    /// <summary>
    /// The history item's autofill Yes/No, from PrescriptionHistoryConverter.ConvertAutofill.
    /// </summary>
    class AutofillConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a PatientProfileHistory or null; any other bound type throws
            // InvalidCastException during binding.
            return PrescriptionHistoryConverter.ConvertAutofill((PatientProfileHistory)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Stateless one-way converter that forwards the bound prescription to PrescriptionConverter for
 * its refill count text.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionItemConverter
{
    /// <summary>
    /// The card's refills remaining, from PrescriptionConverter.ConvertRefills.
    /// </summary>
    class RefillRemainConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws InvalidCastException unless the bound value is a PatientProfile or
            // null.
            return PrescriptionConverter.ConvertRefills((PatientProfile)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Stateless one-way converter that hands the bound prescription to PrescriptionConverter to format
 * its expiry.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionItemConverter
{
    /// <summary>
    /// The card's expiry as a short date, from PrescriptionConverter.ConvertExpires.
    /// </summary>
    class ExpiresConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bound value that is neither a PatientProfile nor null throws InvalidCastException
            // at this cast.
            return PrescriptionConverter.ConvertExpires((PatientProfile)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

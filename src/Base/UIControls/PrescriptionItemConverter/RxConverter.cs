/*
 * Stateless one-way converter: the bound prescription goes to PrescriptionConverter, which formats
 * the Rx number.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionItemConverter
{
    /// <summary>
    /// The card's Rx number, from PrescriptionConverter.ConvertRx.
    /// </summary>
    class RxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a PatientProfile or null; a bound value of any other type throws
            // InvalidCastException.
            return PrescriptionConverter.ConvertRx((PatientProfile)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

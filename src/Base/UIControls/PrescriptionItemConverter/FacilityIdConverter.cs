/*
 * Stateless one-way converter; PrescriptionConverter turns the bound prescription into the store
 * id text shown on the card.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionItemConverter
{
    /// <summary>
    /// The card's store id, from PrescriptionConverter.ConvertFacilityID.
    /// </summary>
    class FacilityIdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a PatientProfile or null passes this cast; any other type throws
            // InvalidCastException.
            return PrescriptionConverter.ConvertFacilityID((PatientProfile)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

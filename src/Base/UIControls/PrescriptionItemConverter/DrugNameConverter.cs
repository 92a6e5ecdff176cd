/*
 * Stateless one-way converter: the bound prescription goes to the shared PrescriptionConverter,
 * which does the formatting.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionItemConverter
{
    /// <summary>
    /// The card's drug name, from PrescriptionConverter.ConvertName.
    /// </summary>
    class DrugNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must supply a PatientProfile or null; other types throw
            // InvalidCastException at the cast.
            return PrescriptionConverter.ConvertName((PatientProfile)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

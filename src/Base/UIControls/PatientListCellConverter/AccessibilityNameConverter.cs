/*
 * Builds an accessibility label for a patient list cell. The localized no-patients text passes
 * through unchanged, and any other value is prefixed with the localized patient word and a space.
 */
using System;
using System.Globalization;
using TorvaNia.Base.i18n;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PatientListCellConverter
{
    class AccessibilityNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string becomes null here, and the label is then just the
            // prefix and a trailing space.
            var binValue = value as string;

            if (binValue == AppResources.Get("Account_NoPatients"))
            {
                return value;
            }
            else
            {
                return $"{AppResources.Get("Account_Patient")} {binValue}";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Formats a bound contact as a display name for a binding, as a one-way converter with no reverse
 * conversion.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.Views.RefillReviewConverter
{
    class ContactToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ContactInfo info = (ContactInfo)value;
            // A null value becomes an empty string rather than a stray space.
            if (info == null)
            {
                return "";
            }
            // First and last name are joined by one space, so "Ann" and "Lee" give "Ann Lee".
            return string.Format("{0} {1}", info.nvcFirstName, info.nvcLastName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

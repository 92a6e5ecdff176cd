using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.CameraBoxViewConverter
{
    /// <summary>
    /// Inverts IsAfter, so the parts meant for "no photo yet" show until a photo is taken.
    /// </summary>
    class IsNoAfterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

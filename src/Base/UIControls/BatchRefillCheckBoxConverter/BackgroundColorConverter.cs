/*
 * Maps a bool binding value to a background color. True picks
 * PrescriptionRefillCheckBoxBackgroundColor from the application resources, false gives
 * Transparent, and converting back always yields null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.BatchRefillCheckBoxConverter
{
	class BackgroundColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            if ((bool)value)
                return (Color)Xamarin.Forms.Application.Current.Resources["PrescriptionRefillCheckBoxBackgroundColor"];
            return Color.Transparent;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}

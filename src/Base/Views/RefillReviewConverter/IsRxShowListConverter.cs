/*
 * Turns a bound list of RxNumberInfo into a bool, true only for a non-null list of at most three
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TorvaNia.Base.Models;
using Xamarin.Forms;

namespace TorvaNia.Base.Views.RefillReviewConverter
{
    class IsRxShowListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<RxNumberInfo> rxList = (List<RxNumberInfo>)value;
            // For example, a Count of 0 or 3 gives true and 4 gives false; a null list gives
            // false, as it also does in IsRxShowButtonConverter.
            if (rxList == null || rxList.Count >3)
            {
                return false;
            }            
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

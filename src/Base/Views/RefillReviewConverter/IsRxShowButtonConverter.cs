using System;
using System.Collections.Generic;
using System.Globalization;
using TorvaNia.Base.Models;
using Xamarin.Forms;

namespace TorvaNia.Base.Views.RefillReviewConverter
{
    class IsRxShowButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<RxNumberInfo> rxList = (List<RxNumberInfo>)value;
            // The threshold is the exact complement of IsRxShowListConverter for a non-null list:
            // a Count of 3 gives false, 4 gives true; a null list gives false here as well as
            // there.
            if (rxList == null || rxList.Count <=3)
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

/*
 * Turns a PatientProfileHistory record into display strings for a prescription history item. Text
 * fields are trimmed, with null becoming empty, and autofill maps to localized Yes or No. Dates
 * and pay amounts are formatted with the current culture. PatientPayDisplayConverter reuses
 * ConvertPatientPay so that a view can show or hide the pay field from one bool.
 */
using TorvaNia.Base.i18n;
using System;
using TorvaNia.RxWebApi;
using TorvaNia.Base.Services;
using System.Globalization;
using Xamarin.Forms;
using TorvaNia.Base;
namespace TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter
{
    public static class PrescriptionHistoryConverter
    {
        public static string ConvertName(TorvaNia.RxWebApi.PatientProfileHistory prescription)
        {
            if (prescription.drugName != null)
            {
                return prescription.drugName.Trim();
            }
            return "";
        }

        public static string ConvertStatus(TorvaNia.RxWebApi.PatientProfileHistory prescription)
        {
            if (prescription.rxStatus != null)
            {
                return prescription.rxStatus.Trim();
            }
            return "";
        }
        
       public static string ConvertRx(TorvaNia.RxWebApi.PatientProfileHistory prescription)
        {
            if (prescription.rxNum != null)
            {
                return prescription.rxNum.Trim();
            }
            return "";
        }
        public static string ConvertAutofill(TorvaNia.RxWebApi.PatientProfileHistory prescription)
        {
            // Only the value 1 counts as autofill; any other value, such as 0 or 2, shows No.
            if(prescription.isAutofill != 1)
            {
                return AppResources.Get("Btn_No");
            }
            return AppResources.Get("Btn_Yes");
        }
        
        public static string ConvertQuantity(TorvaNia.RxWebApi.PatientProfileHistory prescription)
        {
            return prescription.quantity.ToString();
        }

        public static string ConvertSold(TorvaNia.RxWebApi.PatientProfileHistory prescription, bool readable = false)
        {
            // Both a missing date and DateTime.MinValue mean there was no sale and produce an
            // empty string. Otherwise "d" gives the short date, and with readable set, "D" gives
            // the long date.
            if ( prescription.lastSold == null || prescription.lastSold == DateTime.MinValue)
                return "";
            return prescription.lastSold?.ToString(readable ? "D" : "d");
        }

        public static string ConvertPatientPay(TorvaNia.RxWebApi.PatientProfileHistory prescription)
        {
            if (!string.IsNullOrEmpty(prescription.patientPay))
            {
                // The stored text is turned into a float by SafeConvert.ToFloat and then shown in
                // the current culture's currency format.
                var dollar = SafeConvert.ToFloat(prescription.patientPay);
                return dollar.ToString("c");
            }
            return "";
        }
    }

    class PatientPayDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is cast directly to PatientProfileHistory, so this converter expects
            // the whole record rather than a single field. It returns true only when
            // ConvertPatientPay produced text.
            var rxHist =  (TorvaNia.RxWebApi.PatientProfileHistory)value;
            var convertValue = PrescriptionHistoryConverter.ConvertPatientPay(rxHist);
            return !string.IsNullOrEmpty(convertValue);
        }

        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}

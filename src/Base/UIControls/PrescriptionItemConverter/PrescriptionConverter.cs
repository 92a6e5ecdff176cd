/*
 * Supplies display strings for a current prescription item from a PatientProfile record. Drug name
 * and Rx number are trimmed, with null turned into an empty string. Refills remaining and facility
 * ID are returned exactly as stored.
 */
using TorvaNia.Base.i18n;
using System;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.UIControls.PrescriptionItemConverter
{
    public static class PrescriptionConverter
    {
        public static string ConvertName(TorvaNia.RxWebApi.PatientProfile prescription)
        {
            if (prescription.drugName != null)
            {
                return prescription.drugName.Trim();
            }
            return "";
        }

        public static string ConvertRx(TorvaNia.RxWebApi.PatientProfile prescription)
        {
            if (prescription.rxNum != null)
            {
                return prescription.rxNum.Trim();
            }
            return "";
        }

        public static string ConvertRefills(TorvaNia.RxWebApi.PatientProfile prescription)
        {
            return prescription.refillsRemaining;
        }

        public static string ConvertExpires(TorvaNia.RxWebApi.PatientProfile prescription, bool readable = false)
        {
            // Unlike ConvertSold in the history converter, this formats expires without any
            // empty-value check; readable chooses the long "D" form over the short "d" form.
            return prescription.expires.ToString(readable ? "D" : "d");
        }
        
		public static string ConvertFacilityID(PatientProfile prescription)
        {            
            return prescription.facilityID;            
        }
    }
}

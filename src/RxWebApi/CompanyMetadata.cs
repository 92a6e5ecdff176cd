/*
 * Field-only record of one named metadata key for a company, with string, date, float and int
 * value slots.
 */
using System;
using System.Net.NetworkInformation;

namespace TorvaNia.RxWebApi
{
    public class CompanyMetadata
    {
        public int iCompanyID;
        public int iKeyID;
        public String vcKeyName;
        public String vcStringValue;
        public DateTime dtDateValue;
        public float fNumericValue;
        public int bIntValue;
    }
}

/*
 * Holds one company document record: ids, locale, display name and description, flag and sort
 * values, and the document blob with its MIME type and extension, plus UTC creation and update
 * times.
 */
using System;

namespace TorvaNia.RxWebApi
{
    public class CompanyDocument
    {
        public int iCompanyDocID { get; set; }
        public int iCompanyID { get; set; }
        public string vcLocale { get; set; }
        public string nvcName { get; set; }
        public string nvcDescription { get; set; }
        public int iFlags { get; set; }
        public int iSortOrder { get; set; }
        public int iDocBlobID { get; set; }
        public DateTime dtCreatedUTC { get; set; }
        public DateTime dtUpdatedUTC { get; set; }
        public byte[] vbDocBlob { get; set; }
        public string vcMimeType { get; set; }
        public string vcExtension { get; set; }
    }
}

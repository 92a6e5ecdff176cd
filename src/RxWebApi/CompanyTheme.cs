/*
 * Data class for a company theme: its id and parent id, company, domain, subdirectory, name,
 * feature bit mask and delivery store id.
 */
namespace TorvaNia.RxWebApi
{
    public class CompanyTheme
    {
        public int iThemeID { get; set; }
        public int iParentThemeID { get; set; }
        public int iCompanyID { get; set; }
        public string vcDomain { get; set; }
        public string vcSubDir { get; set; }
        public string vcThemeName { get; set; }
        public int iFeatureMask { get; set; }
        public int deliveryStoreID { get; set; }
    }
}

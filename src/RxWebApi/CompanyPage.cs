/*
 * Two page data classes: CompanyPage describes a company page's order, type, locale, title,
 * description, image and URL, and HelpInfo pairs a company and page id with help text.
 */
namespace TorvaNia.RxWebApi
{
    public class CompanyPage
    {
        public int iPageID { get; set; }
        public int iSortOrder { get; set; }
        public PageType iPageType;
        public string vcLocale { get; set; }
        public string nvcTitle { get; set; }
        public string nvcDescription { get; set; }
        public int iPageImageID { get; set; }
        public string vcPageImageExtension { get; set; }
        public string nvcPageURL { get; set; }
        public bool iActive { get; set; }
    }

    public class HelpInfo
    {
        public int iCompanyID { get; set; }
        public int iPageID { get; set; }
        public string description { get; set; }
        public string content { get; set; }
    }
}

using System.Threading.Tasks;
using System.Collections.Generic;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Company info service
    /// </summary>
    public interface ICompany
    {
        /// <summary>
        /// Looks up branding from brand info; GetBrandByCompanyID takes the same input type.
        /// </summary>
        Task<ApiResponse<CompanyInfo>> GetBrand(BrandInfo info);

        Task<ApiResponse<HelpInfo>> GetHelpInfo(BrandInfo info);

        /// <summary>
        /// Get information about all the pages for a given company
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        Task<ApiResponse<List<CompanyPage>>> GetCompanyPages(BrandInfo info);

        Task<ApiResponse<CompanyInfo>> GetBrandByCompanyID(BrandInfo info);

        /// <summary>
        /// Saves the image to fileName and reports the outcome as a DownloadResult rather than an
        /// ApiResponse.
        /// </summary>
        Task<DownloadResult> GetImage(ImageInfo imageInfo, string fileName);

        /// <summary>
        /// Download a document/picture
        /// </summary>
        /// <param name="dID">unique document id</param>
        /// <param name="fileName">path and name to save to</param>
        /// <returns></returns>
        Task<DownloadResult> GetCompanyDocument(int dID, string fileName);

        /// <summary>
        /// Get all the company documents
        /// </summary>
        /// <returns></returns>
        Task<ApiResponse<List<CompanyDocument>>> GetAllCompanyDocuments();

        /// <summary>
        /// Returns the feature list as a string, not as a FeatureMask value.
        /// </summary>
        Task<ApiResponse<string>> GetFeatures();

    }
}

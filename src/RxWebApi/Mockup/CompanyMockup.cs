/*
 * Implements ICompany with canned results that never read their arguments. Every method wraps a
 * fixed value in an already completed task and awaits it, so the whole call finishes
 * synchronously. Most methods return a fresh ApiResponse from its parameterless constructor, the
 * two download methods return a DownloadResult built from false and two empty strings, and
 * GetFeatures alone fills data.
 */
namespace TorvaNia.RxWebApi.Mockup
{
    #region Using Directives

    using global::TorvaNia.RxWebApi;

    using System.Collections.Generic;
    using System.Threading.Tasks;

    #endregion

    public class CompanyMockup : ICompany
    {
        public CompanyMockup()
        {
        }

        public async Task<ApiResponse<CompanyInfo>> GetBrand(BrandInfo info)
        {
            // A new response object is built on each call, so a caller that mutates it does not
            // affect later calls.
            ApiResponse<CompanyInfo> c = await Task<ApiResponse<CompanyInfo>>.FromResult(
                new ApiResponse<CompanyInfo>());

            return c;
        }

        public async Task<ApiResponse<HelpInfo>> GetHelpInfo(BrandInfo info)
        {
            ApiResponse<HelpInfo> c = await Task<ApiResponse<HelpInfo>>.FromResult(
                new ApiResponse<HelpInfo>());

            return c;
        }

        public async Task<ApiResponse<List<CompanyPage>>> GetCompanyPages(BrandInfo info)
        {
            ApiResponse<List<CompanyPage>> c = await Task<ApiResponse<List<CompanyPage>>>.FromResult(
                new ApiResponse<List<CompanyPage>>());

            return c;
        }

        public async Task<ApiResponse<CompanyInfo>> GetBrandByCompanyID(BrandInfo info)
        {
            ApiResponse<CompanyInfo> c = await Task<ApiResponse<CompanyInfo>>.FromResult(
                new ApiResponse<CompanyInfo>());

            return c;
        }

        /// <summary>
        /// Ignores info and fileName and passes the same constructor arguments on every call,
        /// whatever image is asked for.
        /// </summary>
        public async Task<DownloadResult> GetImage(ImageInfo info, string fileName)
        {
            DownloadResult c = await Task<DownloadResult>.FromResult(
                new DownloadResult(false, "", ""));

            return c;
        }

        public async Task<DownloadResult> GetCompanyDocument(int dID, string fileName)
        {
            DownloadResult c = await Task<DownloadResult>.FromResult(
                new DownloadResult(false, "", ""));

            return c;
        }

        public async Task<ApiResponse<List<CompanyDocument>>> GetAllCompanyDocuments()
        {
            ApiResponse<List<CompanyDocument>> c = await Task<ApiResponse<List<CompanyDocument>>>.FromResult(
                new ApiResponse<List<CompanyDocument>>());

            return c;
        }

        /// <summary>
        /// The only method here that populates data, setting it to the fixed string 65535
        /// regardless of any brand or company.
        /// </summary>
        public async Task<ApiResponse<string>> GetFeatures()
        {
            ApiResponse<string> c = new ApiResponse<string>();
            c.data = "65535";
            ApiResponse<string> res = await Task<ApiResponse<string>>.FromResult(c);

            return res;
        }
    }
}

/*
 * Wraps the company endpoints. Brand, help, page, document-list and feature lookups are JSON POSTs
 * through SendPostAsync that return the server's ApiResponse. GetImage and GetCompanyDocument
 * instead save a binary reply to a local file and return a DownloadResult. None of these calls
 * passes a session or contact id, so no such headers are sent.
 */
using Newtonsoft.Json;
using TorvaNia.Base.Models;
using static TorvaNia.Base.Services.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    public class Company : BaseApi , ICompany
    {
        public Company(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<CompanyInfo>> GetBrand(BrandInfo info)
        {
            return await SendPostAsync<CompanyInfo>("Company/GetBrand", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<HelpInfo>> GetHelpInfo(BrandInfo info)
        {
            return await SendPostAsync<HelpInfo>("Company/GetHelpInfo", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<List<CompanyPage>>> GetCompanyPages(BrandInfo info)
        {
            return await SendPostAsync<List<CompanyPage>>("Company/GetCompanyPages", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<List<CompanyDocument>>> GetAllCompanyDocuments()
        {
            // Posts an empty body, so the request carries no parameters at all.
            return await SendPostAsync<List<CompanyDocument>>("Company/GetAllCompanyDocuments", "");
        }

        public async Task<DownloadResult> GetImage(ImageInfo info, string fileName)
        {
            return await DownloadFilePostAsync("Company/GetImage", JsonConvert.SerializeObject(info), fileName);
        }

        public async Task<DownloadResult> GetCompanyDocument(int dID, string fileName)
        {
            // The document id travels in the query string, e.g. dID 7 gives "dID=7", and the file
            // is fetched by GET rather than POST.
            return await DownloadFileGetAsync("Company/GetCompanyDocument", "dID=" + dID, fileName);
        }

        public async Task<ApiResponse<CompanyInfo>> GetBrandByCompanyID(BrandInfo info)
        {
            return await SendPostAsync<CompanyInfo>("Company/GetBrandByCompanyID", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<String>> GetFeatures()
        {
            return await SendPostAsync<string>("Company/GetFeatures", "");
        }
    }
}

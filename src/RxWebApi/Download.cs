/*
 * Exposes one download call that posts a serialized PatientStatementInfo to "Download/Get" and
 * saves the binary reply under the given file name through BaseApi's POST download path.
 */
using Newtonsoft.Json;
using TorvaNia.Base.Models;
using static TorvaNia.Base.Services.Diagnostics;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    public class Download : BaseApi , IDownload
    {
        public Download(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
        {
        }

        public async Task<DownloadResult> Get(PatientStatementInfo info, string fileName)
        {
            return await DownloadFilePostAsync("Download/Get", JsonConvert.SerializeObject(info), fileName);
        }
    }
}

/*
 * Posts brand, store and geocode lookups to the Rx web API through a caller-supplied HttpClient
 * and returns each reply as an ApiResponse. Every public method serializes its argument with
 * Json.NET and goes through SendPostAsync. SendPostAsync builds the request, reads the body and
 * turns a failure inside it into an error response rather than an exception. HttpClient must be
 * set before any call, with a base address for the relative paths.
 */
using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using static TorvaNia.Base.Services.Diagnostics;

namespace TorvaNia.RxWebApi
{
    public class MedsyncBaseApi
    {
        public HttpClient HttpClient {get;set;}

        public async Task<ApiResponse<CompanyInfo>> GetBrand(BrandInfo info)
        {
            return await SendPostAsync<CompanyInfo>("Contact/GetBrand", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyStore[]>> GetStores(StoreLookupInfo info)
        {
            return await SendPostAsync<CompanyStore[]>("Store/GetStores", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<MedsyncCompanyStore[]>> GetStoresMedSync(StoreLookupInfo info, BrandInfo brandInfo)
        {
            // brandInfo must not be null, because its uidDeviceID is read before SendPostAsync is
            // entered, so a null throws outside that method's catch.
            return await SendPostAsync<MedsyncCompanyStore[]>("Store/GetStoresMedSync", JsonConvert.SerializeObject(info), null, brandInfo.uidDeviceID, true);
        }

        public async Task<ApiResponse<MedsyncCompanyStore[]>> GetStoresByZipCodeMedsync(StoreLookupInfo info, BrandInfo brandInfo)
        {
            return await SendPostAsync<MedsyncCompanyStore[]>("Store/GetStoresByZipCodeMedsync", JsonConvert.SerializeObject(info), null, brandInfo.uidDeviceID, true);
        }

        public async Task<ApiResponse<GPS>> GetForwardGeocode(AddressInfo info, BrandInfo brandInfo)
        {
            return await SendPostAsync<GPS>("Store/GetForwardGeocode", JsonConvert.SerializeObject(info), null, brandInfo.uidDeviceID, true);
        }


        #region Base ApiCLient logic

        /// <summary>
        /// Virtual, so a derived class can replace the transport. The HTTP status is not checked,
        /// so a non-2xx reply whose body parses as an ApiResponse is returned as it came.
        /// </summary>
        protected virtual async Task<ApiResponse<T>> SendPostAsync<T>(string apiMethod, string content, Guid? contactID = null, Guid? idDeviceId = null, bool useBrandHeader = false)
        {
            ApiResponse<T> response;
            try
            {
                // The contact-id header goes on this request only, never on the shared client.
                var request = new HttpRequestMessage(HttpMethod.Post, apiMethod);
                if (contactID != null)
                    request.Headers.Add("contact-id", contactID.Value.ToString());

                var stringContent = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
                request.Content = stringContent;
                // If HttpClient was never set, or has no base address for this relative path, the
                // exception lands in the catch below and becomes an error response.
                var rawresponse = await HttpClient.SendAsync(request);
                var rawhtml = await rawresponse.Content.ReadAsStringAsync();
                Console.WriteLine("POST: " + apiMethod);

                // An empty body deserializes to null; it is reported like any unreadable reply.
                response = JsonConvert.DeserializeObject<ApiResponse<T>>(rawhtml) ?? throw new JsonSerializationException("Empty reply from " + apiMethod);
            }
            catch (Exception ex)
            {
                // Every exception raised in the try block, timeouts and cancellation included, is
                // logged with the API path as its context. It is then mapped to errorCode 500
                // carrying the exception text, so callers test success instead of catching.
                Analytics.LogException(ex, apiMethod);
                response = ApiResponse<T>.ErrorResponse((int)HttpStatusCode.InternalServerError, ex.Message);
            }

            return response;
        }

        #endregion
    }
}

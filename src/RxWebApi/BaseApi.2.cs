using System;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using TorvaNia.Base.Services.Diagnostics;
using System.Net;
using Plugin.CurrentActivity;

namespace TorvaNia.RxWebApi
{
    public class BaseApi
    {
        protected string BaseUrl { get; set; }
        protected HttpClient HttpClient { get; set; }

        public BaseApi(string baseUrl, HttpClient httpClient)
        {
            BaseUrl = baseUrl;
            HttpClient = httpClient;
        }

        /// <summary>
        /// The HTTP status code is not checked; the body is deserialized as an ApiResponse&lt;T&gt;
        /// whatever the status. Any exception on the way becomes an ErrorResponse with code 500 and
        /// the exception's message.
        /// </summary>
        protected virtual async Task<ApiResponse<T>> SendPostAsync<T>(string apiMethod, string content, Guid? contactID = null, Guid? idDeviceId = null, bool useBrandHeader = false)
        {
            ApiResponse<T> response;
            try
            {
                // DefaultRequestHeaders belong to the shared client, so this header goes on every
                // request that client sends until it is removed below.
                if (contactID != null)
                    HttpClient.DefaultRequestHeaders.Add("contact-id", contactID.Value.ToString());

                var stringContent = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
                var rawresponse = await HttpClient.PostAsync(apiMethod, stringContent);
                var rawhtml = await rawresponse.Content.ReadAsStringAsync();
                Console.WriteLine(rawhtml);

                // Removed after the reply is read, so the next call without a contactID sends no
                // contact-id.
                HttpClient.DefaultRequestHeaders.Remove("contact-id");

                response = JsonConvert.DeserializeObject<ApiResponse<T>>(rawhtml);
            }
            catch (Exception ex)
            {
                Analytics.LogException(ex, apiMethod);
                response = ApiResponse<T>.ErrorResponse((int)HttpStatusCode.InternalServerError, ex.Message);
            }

            return response;
        }
    }
}

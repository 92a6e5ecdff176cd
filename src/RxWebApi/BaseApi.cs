/*
 * Provides the shared HTTP plumbing that the endpoint classes inherit: JSON POST and GET calls
 * that deserialize an ApiResponse<T> envelope, and POST and GET downloads that save the response
 * body to a local file. Each call builds a new HttpRequestMessage from BaseUrl plus a partial path
 * and sends it through the single HttpClient given at construction. Session and contact headers
 * are added only when ids are passed. Failures come back as return values rather than exceptions.
 * Non-200 replies carry the HTTP status code. Network or parsing failures carry a
 * Xamarin.Essentials NetworkAccess value cast to int, with a user-facing message.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TorvaNia.Base.Models;
using static TorvaNia.Base.Services.Diagnostics;
using System.Linq;
using System.Net;
using Xamarin.Essentials;

namespace TorvaNia.RxWebApi
{
    public class BaseApi
    {
        /// <summary>
        /// Shared by every request of this instance and not disposed anywhere here; whoever
        /// supplies it owns its lifetime.
        /// </summary>
        protected HttpClient HttpClient;
        private readonly string SessionHeader = "X-SessionId";
        private readonly string ContactHeader = "X-ContactId";
        private readonly string ProductionLevelHeader = "X-ProductionLevel";

        /// <summary>
        /// Concatenated directly with the partial path, with no separator added, so it must already
        /// end where a path can continue, e.g. with a trailing slash before "Account/CreateLogin".
        /// </summary>
        protected string BaseUrl = string.Empty;

        /// <summary>
        /// Used for every ApiResponse&lt;T&gt; deserialization in SendPostAsync and SendGetAsync,
        /// routing Json.NET errors to HandleDeserializationError.
        /// </summary>
        private JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Error = HandleDeserializationError
        };

        public BaseApi(string baseUrl, HttpClient httpClient)
        {
            BaseUrl = baseUrl;
            HttpClient = httpClient;
        }

        public static void HandleDeserializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs errorArgs)
        {
        }


        /// <summary>
        /// Creates a web post request to the give partial url and with the give content and returns deserializes the result 
        /// </summary>
        /// <typeparam name="T">the expected type of the response</typeparam>
        /// <param name="partialUrl">the url to post to</param>
        /// <param name="content">the json request content</param>
        /// <returns>the api response</returns>
        protected async Task<ApiResponse<T>> SendPostAsync<T>(string partialUrl, string content, Guid? contactId = null, Guid? sessionId = null)
        {

            try
            {
                Console.WriteLine("POST: " + BaseUrl + partialUrl);
                using (var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + partialUrl))
                {
                    using (var postContent = new StringContent(content, Encoding.UTF8, "application/json"))
                    {
                        request.Headers.Clear();
                        // Headers are added only for non-null ids. Callers pass default (null for
                        // Guid?) to leave one out, so a session-only call sends X-SessionId and no
                        // X-ContactId.
                        if (sessionId != null)
                            request.Headers.Add(SessionHeader, sessionId.ToString());
                        if (contactId != null)
                            request.Headers.Add(ContactHeader, contactId.ToString());
                        // The production level is sent as the enum's integer value on every POST,
                        // whether or not any id headers were added.
                        request.Headers.Add(ProductionLevelHeader, ((int) WebApi.ProductionLevel).ToString());

                        request.Content = postContent;

                        // Exceptions thrown by SendAsync itself, such as a timeout surfacing as
                        // TaskCanceledException, skip the inner catches below and go straight to
                        // the outer handlers.
                        using (var response = await HttpClient.SendAsync(request))
                        {
                            try
                            {
                                string result = await response.Content.ReadAsStringAsync();
                                // Any status other than 200 returns an error response carrying the
                                // numeric HTTP status and the raw body text without parsing it;
                                // e.g. a 500 reply yields code 500.
                                if (response.StatusCode != HttpStatusCode.OK)
                                    return ApiResponse<T>.ErrorResponse((int)response.StatusCode,"Operation " + partialUrl + "Failed: " + result);

                                // An empty body deserializes to null: an invalid server response too.
                                return JsonConvert.DeserializeObject<ApiResponse<T>>(result, SerializerSettings) ?? throw new JsonSerializationException("Empty reply from " + partialUrl);
                            }
                            catch (TaskCanceledException e)
                            {
                                // These UserExceptions do not leave the method: the outer catch
                                // blocks below receive them and turn them into an error
                                // ApiResponse instead.
                                throw new UserException("Network Error!", "Server Not Responding!", e);
                            }
                            catch (TimeoutException e)
                            {
                                throw new UserException("Network Error!", "Server Not Responding!", e);
                            }
                            catch (Exception e)
                            {
                                throw new UserException("Network Error!", "Internal Error: Invalid Server Response!", e);
                            }

                        }
                    }
                }
            }
            catch (HttpRequestException httpReqExp)
            {
                // With no network at all, the result reports NetworkAccess.Local and nothing is
                // logged, whatever the exception details say.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                    return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Local, "Network not available, please check your connection.");

                Analytics.LogException(httpReqExp);
                // Only an inner WebException is examined. Its Status picks the code and message
                // below; e.g. a Timeout status gives NetworkAccess.Local with the timed-out text.
                // Statuses not listed fall through to the generic return with the exception
                // message.
                if (httpReqExp.InnerException?.GetType() == typeof(System.Net.WebException))
                {
                    WebException e = (WebException)httpReqExp.InnerException;
                    if (e.Status == WebExceptionStatus.TrustFailure)
                        return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Unknown, "Could not load data because the server is not trusted.");
                    if (e.Status == WebExceptionStatus.Timeout)
                        return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Local, "Network connection timed out, please ensure a network is available.");
                    if (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.ConnectionClosed)
                        return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Local, "Network connection issue, please ensure a network is available.");
                    if (e.Status == WebExceptionStatus.UnknownError)
                        return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Local, "General network connection issue, please ensure a network is available.");
                    if (e.Status == WebExceptionStatus.NameResolutionFailure)
                        return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.None, "Network address unknown, please ensure a network is available.");
                }

                return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Unknown, httpReqExp.Message);
            }
            catch (Exception e)
            {
                // Any other exception is logged and returned with NetworkAccess.Unknown and the
                // exception's own message.
                Analytics.LogException(e);
                return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Unknown, e.Message);
            }
        }
        /// <summary>
        /// Creates a web get request to the give partial url and with the give query content and returns deserializes the result 
        /// </summary>
        /// <typeparam name="T">the expected type of the response</typeparam>
        /// <param name="partialUrl">the url to get from</param>
        /// <param name="urlContent">the url query content</param>
        /// <returns>the api response</returns>
        protected async Task<ApiResponse<T>> SendGetAsync<T>(string partialUrl, string urlContent, Guid? contactId = null, Guid? sessionId = null)
        {

            try
            {

                // The query string is appended as given, with no encoding, so urlContent must
                // already be a valid query; e.g. "dID=5" yields "Company/GetCompanyDocument?dID=5"
                // after BaseUrl.
                using (var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + partialUrl + "?" +  urlContent))
                {
                
                        request.Headers.Clear();
                        // Unlike the POST path, no production-level header is sent on GET
                        // requests.
                        if (sessionId != null)
                            request.Headers.Add(SessionHeader, sessionId.ToString());
                        if (contactId != null)
                            request.Headers.Add(ContactHeader, contactId.ToString());

                        using (var response = await HttpClient.SendAsync(request))
                        {
                            try
                            {
                                string result =
                                    await response.Content.ReadAsStringAsync();
                                if (response.StatusCode != HttpStatusCode.OK)
                                    return ApiResponse<T>.ErrorResponse((int)response.StatusCode,  "Operation " + partialUrl + "Failed: " + result);

                                // An empty body deserializes to null: an invalid server response too.
                                return JsonConvert.DeserializeObject<ApiResponse<T>>(result, SerializerSettings) ?? throw new JsonSerializationException("Empty reply from " + partialUrl);
                            }
                            catch (TaskCanceledException e)
                            {
                                // As in SendPostAsync, these are caught by the outer handler below
                                // and returned as an error response.
                                throw new UserException("Network Error!", "Server Not Responding!", e);
                            }
                            catch (TimeoutException e)
                            {
                                throw new UserException("Network Error!", "Server Not Responding!", e);
                            }
                            catch (Exception e)
                            {
                                throw new UserException("Network Error!", "Internal Error: Invalid Server Response!", e);
                            }

                        }
                    }
                }
            catch (Exception e)
            {
                // A single handler covers every failure here. No network gives NetworkAccess.Local
                // without logging; anything else is logged and returned as NetworkAccess.Unknown
                // with the exception message. The WebException status mapping of the POST path is
                // not applied.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                    return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Local, "Network not available, please check your connection.");
                Analytics.LogException(e);
                return ApiResponse<T>.ErrorResponse((int)Xamarin.Essentials.NetworkAccess.Unknown, e.Message);
            }
        }

        /// <summary>
        /// Creates a web post request to the give partial url and with the give content and returns the result as a downloaded file
        /// </summary>
        /// <param name="partialUrl">the url to post to</param>
        /// <param name="content">the json request content</param>
        /// <returns>the download result</returns>
        protected async Task<DownloadResult> DownloadFilePostAsync(string partialUrl, string content, string fileName)
        {
            // Stays empty until the body has been written, and is returned in the success result
            // only after all using blocks have closed.
            string filePath = string.Empty;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + partialUrl))
                {
                    using (var postContent = new StringContent(content, Encoding.UTF8, "application/json"))
                    {
                        // No session, contact or production-level headers are sent for downloads.
                        request.Headers.Clear();
                        request.Content = postContent;
                        using (var response = await HttpClient.SendAsync(request))
                        {
                            // A non-200 status becomes a failed result whose message is the status
                            // name, e.g. "NotFound" for a 404 reply.
                            if (response.StatusCode != HttpStatusCode.OK)
                                return new DownloadResult(false, string.Empty, response.StatusCode.ToString());

                            // A JSON reply is taken as the server's error envelope instead of a
                            // file, and its errorMessage is returned in a failed result.
                            if (response.Content.Headers.ContentType?.MediaType == "application/json")
                            {
                                var result = await response.Content.ReadAsStringAsync();
                                return new DownloadResult(false, string.Empty, JsonConvert.DeserializeObject<ApiResponse<string>>(result).errorMessage);
                            }

                            var fileContent = await response.Content.ReadAsByteArrayAsync();
                            // The file goes to the user's Personal folder under the given name; an
                            // existing file of that name is deleted and replaced by the full body.
                            filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), fileName);

                            if (File.Exists(filePath))
                                File.Delete(filePath);

                            File.WriteAllBytes(filePath, fileContent);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including file-system errors while saving, returns a failed result;
                // the exception is left unlogged only when the device reports no network.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                    return new DownloadResult(false, string.Empty, "Network not available, please check your connection.");
                Analytics.LogException(e);
                return new DownloadResult(false, string.Empty, e.Message);
            }

            return new DownloadResult(true, filePath, string.Empty);
        }

        /// <summary>
        /// Creates a web get request to the give partial url and with the give content and returns the result as a downloaded file
        /// </summary>
        /// <param name="partialUrl">the url to get from</param>
        /// <param name="urlContent">the url query content</param>
        /// <returns>the download result</returns>
        protected async Task<DownloadResult> DownloadFileGetAsync(string partialUrl, string urlContent, string fileName)
        {
            string filePath = string.Empty;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + partialUrl + "?" + urlContent))
                {
                    request.Headers.Clear();
                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                            return new DownloadResult(false, string.Empty, response.StatusCode.ToString());

                        var fileContent = await response.Content.ReadAsByteArrayAsync();
                        // A body that begins with {"success" has those seven letters at bytes 2 to
                        // 8, so it is read as a JSON error envelope rather than a file. A body
                        // shorter than nine bytes makes GetString throw, and the catch below
                        // returns a failed result.
                        var bytesAsString = System.Text.Encoding.Default.GetString(fileContent, 2, 7);
                        if (bytesAsString == "success")
                        {
                            var result = await response.Content.ReadAsStringAsync();
                            return new DownloadResult(false, string.Empty, JsonConvert.DeserializeObject<ApiResponse<string>>(result).errorMessage);
                        }
                        // Saving follows the same rule as the POST download: the Personal folder,
                        // with any existing file of that name replaced.
                        filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), fileName);

                        if (File.Exists(filePath))
                            File.Delete(filePath);

                        File.WriteAllBytes(filePath, fileContent);
                    }
                }
            }
            catch (Exception e)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                    return new DownloadResult(false, string.Empty, "Network not available, please check your connection.");
                Analytics.LogException(e);
                return new DownloadResult(false, string.Empty, e.Message);
            }

            return new DownloadResult(true, filePath, string.Empty);
        }
    }
}

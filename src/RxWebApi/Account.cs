/*
 * Wraps the account endpoints of a JSON web API: each method serializes its request object with
 * Json.NET and posts it through the inherited SendPostAsync under an "Account/..." path, returning
 * the server's ApiResponse unchanged. Methods that take a session id pass it as the last argument,
 * so it travels in a request header. They pass default for the contact id, so no contact header
 * goes out. SubmitLogin adds a step after the call: it fills the returned account's Settings
 * dictionary from its Metadata text through ParseMetaData, or marks the response as an error when
 * no account came back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorvaNia.Base.Models;
using static TorvaNia.Base.Services.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Holds no state of its own; the base URL and the shared HttpClient given to the constructor
    /// are kept by BaseApi and used by every call here.
    /// </summary>
    public class Account : BaseApi , IAccount
    {
        

        public Account(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<string>> CreateLogin(CreateLoginInfo info)
        {
            return await SendPostAsync<string>("Account/CreateLogin", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> AddPatient(AddPatientInfo info)
        {
            return await SendPostAsync<string>("Account/AddPatientAccount", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> RemovePatient(RemovePatientInfo info)
        {
            return await SendPostAsync<string>("Account/RemovePatientAccount", JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// Rebuilds acct.Settings from the JSON text in acct.Metadata. Settings is replaced with an
        /// empty dictionary first, so after blank Metadata or a failure it is empty or holds only
        /// the entries added before the error. Keys are lowercased, so "Theme" and "theme" collide
        /// and Add throws on the second one. That exception, like a parse error, is logged and
        /// swallowed and never reaches the caller.
        /// </summary>
        public void ParseMetaData(UserAccount acct)
        {
            try
            {
                acct.Settings = new Dictionary<string, object>();
                if (string.IsNullOrEmpty(acct.Metadata) || String.IsNullOrWhiteSpace(acct.Metadata))
                    return;

                JObject js = JObject.Parse(acct.Metadata);
                // Without a "metadata" property the object itself holds the keys: Login reads the
                // same text as a flat object of strings.
                foreach (var x in (JObject)(js["metadata"] ?? js))
                {
                    acct.Settings.Add(x.Key.ToLower(), x.Value.ToObject<Object>());
                }
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
            }

        }

        public async Task<ApiResponse<UserAccount>> SubmitLogin(SubmitLoginInfo info)
        {
            var result = await SendPostAsync<UserAccount>("Account/SubmitLogin", JsonConvert.SerializeObject(info));
            // A failed call is returned untouched; only a successful one is checked for a missing
            // account.
            if (result.success)
            {
                if (result.data != null)
                {
                    ParseMetaData(result.data);
                }
                else
                {
                    Analytics.LogInfo("SubmitLogin", "Account success with null patient data");
                    // success stays true while error is set, so a caller that checks only success
                    // still sees a successful response here.
                    result.error = true;
                    result.errorMessage = "Unable to obtain patient records. Please try again later.";
                }
            }
            return result;
        }

        public async Task<ApiResponse<string>> UpdatePassword(PasswordInfo info, Guid sessionId)
        {
            // Passing default for the contact id gives null, so SendPostAsync adds only the
            // session header, unlike the overload below, which sends neither.
            return await SendPostAsync<string>("Account/UpdatePassword", JsonConvert.SerializeObject(info),default, sessionId);
        }



        public async Task<ApiResponse<string>> UpdatePassword(PasswordInfo info)
        {
            return await SendPostAsync<string>("Account/UpdatePassword", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> UpdateEmail(EmailInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Account/UpdateEmail", JsonConvert.SerializeObject(info), default, sessionId);
        }

        public async Task<ApiResponse<string>> RecoverPassword(RecoverInfo info)
        {
            return await SendPostAsync<string>("Account/RecoverPassword", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> RecoverLogin(EmailInfo info)
        {
            return await SendPostAsync<string>("Account/RecoverLogin", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> RecoverUserName(EmailInfo info)
        {
            return await SendPostAsync<string>("Account/RecoverUserName", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> VerifySession(Guid sessionId)
        {
            // An empty string is posted as the body, so the session id in the header is the only
            // value the request carries.
            return await SendPostAsync<string>("Account/VerifySession", "", default, sessionId);
        }

        public async Task<ApiResponse<string>> PRILALIOResetPassword(PRILALIOResetPasswordInfo info)
        {
            return await SendPostAsync<string>("Account/PRILALIOResetPassword", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<LanritorTensAccount>> LanritorTensFetch(string account)
        {
            LanritorTensInfo info = new LanritorTensInfo{ vcAccount = account };
            return await SendPostAsync<LanritorTensAccount>("Account/LanritorTensFetch", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<int>> PDXSMSLinkSetupRequest(SMSLinkInfo info)
        {
            return await SendPostAsync<int>("Account/PDXSMSLinkSetupRequest", JsonConvert.SerializeObject(info));
        }

        

    }
}

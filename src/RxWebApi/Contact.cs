/*
 * Wraps the refill-contact endpoints as JSON POSTs through SendPostAsync. Methods that take a
 * contact id pass it as the third argument, which BaseApi sends as the X-ContactId header with no
 * session header. SubmitRefillContactInfo sends neither header.
 */
using Newtonsoft.Json;
using TorvaNia.Base.Models;
using static TorvaNia.Base.Services.Diagnostics;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    public class Contact : BaseApi , IContact
    {
        public Contact(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<ContactInfo>> GetRefillContactInfo(Guid contactId)
        {
            // Posts an empty body, so the contact id header is the only value this request
            // carries.
            return await SendPostAsync<ContactInfo>("Contact/GetRefillContactInfo", "",contactId);
        }

        public async Task<ApiResponse<string>> UpdateRefillContactSettings(SettingsInfo info, Guid contactId)
        {
            // The settings object is serialized whole as the JSON body alongside the contact
            // header.
            return await SendPostAsync<string>("Contact/UpdateRefillContactSettings", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<string>> UpdateRefillContactInfo(ContactInfo info, Guid contactId)
        {
            return await SendPostAsync<string>("Contact/UpdateRefillContactInfo", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<string>> SubmitRefillContactInfo(ContactInfo info)
        {
            return await SendPostAsync<string>("Contact/SubmitRefillContactInfo", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> SetAppVersion(VersionInfo info, Guid contactId)
        {
            return await SendPostAsync<string>("Contact/SetAppVersion", JsonConvert.SerializeObject(info),contactId);
        }
    }
}

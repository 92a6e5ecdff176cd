/*
 * Implements IContact with stubs: each method ignores its arguments, contactId included, and
 * returns an ApiResponse made by its parameterless constructor through an already completed task.
 */
namespace TorvaNia.RxWebApi.Mockup
{
    #region Using Directives

    using global::TorvaNia.RxWebApi;

    using System;
    using System.Threading.Tasks;

    #endregion

    public class ContactMockup : IContact
    {
        public ContactMockup()
        {
        }

        public async Task<ApiResponse<ContactInfo>> GetRefillContactInfo(Guid contactId)
        {
            ApiResponse<ContactInfo> c = await Task<ApiResponse<ContactInfo>>.FromResult(
                new ApiResponse<ContactInfo>());

            return c;
        }

        /// <summary>
        /// Nothing is stored, so a later GetRefillContactInfo does not reflect settings or contact
        /// info passed to the update methods.
        /// </summary>
        public async Task<ApiResponse<string>> UpdateRefillContactSettings(SettingsInfo info, Guid contactId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        public async Task<ApiResponse<string>> UpdateRefillContactInfo(ContactInfo info, Guid contactId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        /// <summary>
        /// No check of info happens here; an incomplete or null info yields the same unfilled
        /// response as a complete one.
        /// </summary>
        public async Task<ApiResponse<string>> SubmitRefillContactInfo(ContactInfo info)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(new ApiResponse<string>());

            return c;
        }

        /// <summary>
        /// The version in info is discarded, and every call yields an equivalent fresh response.
        /// </summary>
        public async Task<ApiResponse<string>> SetAppVersion(VersionInfo info, Guid contactId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(new ApiResponse<string>());

            return c;
        }
    }
}

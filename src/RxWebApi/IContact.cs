using System;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Used for device contact info from push notification service e.g. Urban Airship
    /// </summary>
    public interface IContact
    {
        /// <summary>
        /// Get device contact info from push notification service e.g. Urban Airship
        /// </summary>
        /// <param name="contactId">Unique contact id</param>
        Task<ApiResponse<ContactInfo>> GetRefillContactInfo(Guid contactId);

        /// <summary>
        /// Update device contact info with pharmacy push notification settings
        /// </summary>
        /// <param name="info">Settings</param>
        /// <param name="contactId">Unique contact id</param>
        Task<ApiResponse<string>> UpdateRefillContactSettings(SettingsInfo info, Guid contactId);

        /// <summary>
        /// Update device contact
        /// </summary>
        /// <param name="info"></param>
        /// <param name="contactId">Unique contact id</param>
        Task<ApiResponse<string>> UpdateRefillContactInfo(ContactInfo info, Guid contactId);

        /// <summary>
        /// Submit device contact info for starting push notifications
        /// </summary>
        /// <param name="info">contact info</param>
        /// <returns></returns>
        Task<ApiResponse<string>> SubmitRefillContactInfo(ContactInfo info);

        /// <summary>
        /// Update the app version
        /// </summary>
        /// <param name="info"></param>
        /// <param name="contactId">Unique contact id</param>
        /// <returns></returns>
        Task<ApiResponse<string>> SetAppVersion(VersionInfo info, Guid contactId);

    }
}

/*
 * Request shapes for contact data: a settings integer alone, a device's contact record with
 * company, locale, personal details and options, and an app version report with device and push
 * details.
 */
using System;

namespace TorvaNia.RxWebApi
{
    public class SettingsInfo
    {
        public int iSettings { get; set; }
    }

    public class ContactInfo
    {
        /// <summary>
        /// The nullable int and bool members can stay null, which is distinct from sending zero or
        /// false.
        /// </summary>
        public int? iCompanyID { get; set; }
        public string vcDeviceOS { get; set; }
        public string vcDeviceToken { get; set; }
        public string vcLocale { get; set; }
        public String nvcFirstName { get; set; }
        public String nvcLastName { get; set; }
        public String nvcEmail { get; set; }
        public string vcPhoneNumber { get; set; }
        public string vcRewardsCard { get; set; }
        public string vcVersion { get; set; }
        public int? iSettings { get; set; }
        public int? iHasUserName { get; set; }
        public bool? iDisposable { get; set; }
        public int? iPushVersion { get; set; }
        public string vcMetadata { get; set; }
        public Guid idPatientToken { get; set; }
    }

    public class VersionInfo
    {
        public string vcVersion { get; set; }
        public string vcDeviceOS { get; set; }
        public string vcDeviceToken { get; set; }
        public string vcDeployType { get; set; }
        public int iPushVersion { get; set; }
    }
}

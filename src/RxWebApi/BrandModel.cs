/*
 * Defines the plain data shapes exchanged with the Rx web API: request bodies that callers fill
 * and Json.NET serializes, and reply types that it deserializes into. Apart from
 * UserAccount.FullName they hold no logic, so their rules come from how Json.NET maps them.
 * Property names become JSON keys as written, unset value-typed members go out as their defaults,
 * and reply members that the JSON omits keep their defaults. The types group into login and
 * patient requests, the PRILALIO account and prescription exchange, and brand, image and company
 * settings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorvaNia.RxWebApi
{
    #region Brand

    /// <summary>
    /// Login-creation request. dob is a non-nullable DateTime, so an unset value is written as
    /// DateTime.MinValue rather than left out of the body.
    /// </summary>
    public class CreateLoginInfo
    {
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string nickname { get; set; }
        public DateTime dob { get; set; }
        public string rx { get; set; }
        public int iStoreID { get; set; }
        public string username { get; set; }
        public string phone { get; set; }
        public string password { get; set; }
        public string email { get; set; }
    }

    /// <summary>
    /// Adds the acting user's token to every CreateLoginInfo field. Json.NET writes inherited
    /// properties too, so the body carries both sets of keys side by side at one level.
    /// </summary>
    public class AddPatientInfo : CreateLoginInfo
    {
        public Guid idUserToken { get; set; }
    }

    public class RemovePatientInfo
    {
        public Guid idUserToken { get; set; }
        public Guid idPatientToken { get; set; }
    }

    public class SubmitLoginInfo
    {
        public string vcUserName { get; set; }
        public string vcPassword { get; set; }
        public string vcVersion { get; set; }
    }

    public class PasswordInfo
    {
        public Guid idUserToken { get; set; }
        public string vcOldPassword { get; set; }
        public string vcNewPassword { get; set; }
    }

    public class EmailInfo
    {
        public string vcEmail { get; set; }
    }

    /// <summary>
    /// dtDOB is non-nullable, so it is always present in the body even when the caller never set
    /// it.
    /// </summary>
    public class RecoverInfo
    {
        public string vcUserName { get; set; }
        public string vcRefillNumber { get; set; }
        public DateTime dtDOB { get; set; }
    }

    #endregion

    #region PRILALIO
    /// <summary>
    /// Registration request. masterAccountGuid is nullable, so leaving it null sends a JSON null,
    /// while birthdate and iStoreID always go out with a value.
    /// </summary>
    public class PRILALIORegisterInfo
    {
        public string accountName { get; set; }
        public string password { get; set; }
        public string passwordConfirmation { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zipCode { get; set; }
        public string phone { get; set; }
        public string emailAddress { get; set; }
        public DateTime birthdate { get; set; }
        public string rxNumber { get; set; }
        public int iStoreID { get; set; }
        public Guid? masterAccountGuid { get; set; }
    }

    public class PRILALIOLoginInfo
    {
        public string accountName { get; set; }
        public string password { get; set; }
        /// <summary>
        /// Declared as an int rather than a bool, so it is written to the body as a number.
        /// </summary>
        public int returnLinkedAccounts { get; set; }
    }


    public class PRILALIOResetPasswordInfo
    {
        public string accountName { get; set; }
        public string emailAddress { get; set; }
        public string lastName { get; set; }
        public string phone { get; set; }
        public string zipCode { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// daysHistory and returnRxHistory are ints sent as numbers, and both are 0 when the caller
    /// sets nothing.
    /// </summary>
    public class PRILALIOPatientServiceInfo
    {
        public Guid accountGuid { get; set; }
        public int daysHistory { get; set; }
        public int returnRxHistory { get; set; }
    }

    public class PRILALIOAccountGuidInfo
    {
        public Guid accountGuid { get; set; }
    }

    public class PRILALIOValidatePINInfo
    {
        public Guid accountGuid { get; set; }
        public string mtmPIN { get; set; }
    }

    public class AccountInfo
    {
        public Guid idContact { get; set; }
        public Guid idSession { get; set; }
        public string vcEmail { get; set; }
        public int iDefaultStore { get; set; }
        public int iTempPasswordFound { get; set; }
    }

    /// <summary>
    /// Login reply. accounts stays null when the JSON has no accounts key, so readers meet null as
    /// well as an empty list.
    /// </summary>
    public class PRILALIOLoginAccounts
    {
        public List<PRILALIOLoginAccount> accounts { get; set; }
        public Guid accountGuid { get; set; }
        public string metaData { get; set; }
        public string nvcResponseMessage { get; set; }
        public int iReturnValue { get; set; }
    }

    public class PRILALIOLoginAccount
    {
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string nickname { get; set; }
        public Guid accountGuid { get; set; }
        public int mtmPINVerified { get; set; }
        public bool isMaster { get; set; }
        public bool masterLoginIsValid { get; set; }
        public string phone { get; set; }
    }

    /// <summary>
    /// Uses PascalCase names, unlike its neighbours. Json.NET matches keys case-insensitively when
    /// reading, so a camelCase reply still fills these properties, but serializing one writes the
    /// PascalCase names.
    /// </summary>
    public class PRILALIOPatientInfo
    {
        public List<PRILALIOPatientPrescription> Prescriptions { get; set; }
        public List<PRILALIOPatientHistory> History { get; set; }
        public string ResponseMessage { get; set; }
        public string Phone { get; set; }
        public int ReturnValue { get; set; }
    }

    public class PRILALIOInsertPatientAccountInfo
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string nickName { get; set; }
        public string rxNumber { get; set; }
        public Guid idUserToken { get; set; }
    }

    /// <summary>
    /// Each DateTime here is non-nullable. A JSON null for txFilled, txSold or expire makes
    /// Json.NET throw instead of binding, and a missing key leaves DateTime.MinValue.
    /// </summary>
    public class PRILALIOPatientPrescription
    {
        public int rxNum { get; set; }
        public int store { get; set; }
        public string Status { get; set; }
        public int refAut { get; set; }
        public int refRem { get; set; }
        public string txWillCallReady { get; set; }
        public DateTime txFilled { get; set; }
        public DateTime txSold { get; set; }
        public DateTime expire { get; set; }
        public string sigText { get; set; }
        public string prefill { get; set; }
        /// <summary>
        /// quantity and txDays are doubles, so a fractional amount such as 2.5 binds without loss,
        /// while rxNum, store, refAut and refRem are ints.
        /// </summary>
        public double quantity { get; set; }
        public double txDays { get; set; }
        public string docLastName { get; set; }
        public string docFirstName { get; set; }
        public string docPhone { get; set; }
        public string drugName { get; set; }
        public string txStatus { get; set; }
        public string txPrice { get; set; }
        public string isRefillable { get; set; }
        public int displayGroup { get; set; }
        public string storeAddress { get; set; }
        public string storeCSZ { get; set; }
        public string storePhone { get; set; }
    }

    /// <summary>
    /// Has the same fields as PRILALIOPatientPrescription except displayGroup and the three store
    /// fields, and the same DateTime rule applies.
    /// </summary>
    public class PRILALIOPatientHistory
    {
        public int rxNum { get; set; }
        public int store { get; set; }
        public string Status { get; set; }
        public int refAut { get; set; }
        public int refRem { get; set; }
        public string txWillCallReady { get; set; }
        public DateTime txFilled { get; set; }
        public DateTime txSold { get; set; }
        public DateTime expire { get; set; }
        public string sigText { get; set; }
        public string prefill { get; set; }
        public double quantity { get; set; }
        public double txDays { get; set; }
        public string docLastName { get; set; }
        public string docFirstName { get; set; }
        public string docPhone { get; set; }
        public string drugName { get; set; }
        public string txStatus { get; set; }
        public string txPrice { get; set; }
        public string isRefillable { get; set; }
    }

    #endregion

    /// <summary>
    /// Signed-in user state: it holds the two Guid tokens, contact details and a free-form Settings
    /// map, with FullName worked out on each read.
    /// </summary>
    public class UserAccount
    {
        public string UserName { get; set; }
        public Guid idUserToken { get; set; }
        public Guid idSessionToken { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Joins the names with a space: FirstName "A" and LastName null give "A ", and both null
        /// give a single space. Json.NET writes this read-only value when serializing but never
        /// reads it back.
        /// </summary>
        public string FullName => FirstName + " " + LastName;
        public string Phone { get; set; }
        public string EmailAddress { get; set; }
        public string Metadata { get; set; }

        /// <summary>
        /// Values typed as Object come back from Json.NET as long, double, string or bool, or as
        /// JObject or JArray for nested JSON, so readers must convert them rather than cast them to
        /// their own types.
        /// </summary>
        public Dictionary<String, Object> Settings { get; set; }
    }

    public class LanritorTensInfo
    {
        public string vcAccount { get; set; }
    }

    /// <summary>
    /// Uses public fields instead of properties, and Json.NET reads and writes public fields the
    /// same way.
    /// </summary>
    public class LanritorTensAccount
    {
        public string vcAccount;
        public int iRefillsMade;
        public DateTime dtUpdatedLocal;
    }

    public class SMSLinkInfo
    {
        public Guid idUserToken { get; set; }
        public bool IsEnabled { get; set; }
        public string vcMobileNumber { get; set; }
    }

    /// <summary>
    /// Identifies the calling app and device. MedsyncBaseApi reads uidDeviceID from it for each of
    /// its store and geocode posts.
    /// </summary>
    public class BrandInfo
    {
        public string vcBrandCode { get; set; }
        public string vcLocale { get; set; }
        public string vcPageType { get; set; }
        public string vcDeviceOS { get; set; }
        public string vcAppVersion { get; set; }
        public Guid uidDeviceID { get; set; }
    }

    public class ImageInfo
    {
        public float imageID { get; set; }
        public string imageName { get; set; }
        public string imageURL { get; set; }
        public string imageTitle { get; set; }
        public string imageDesc { get; set; }
    }

    public class DocumentInfo
    {
        public int iCompanyDocID { get; set; }
    }

    /// <summary>
    /// Brand reply returned by MedsyncBaseApi.GetBrand. iCompanyID and MetaData are fields rather
    /// than properties, but Json.NET binds them the same way. MetaData (a list) and vcMetadata (a
    /// string) are separate members filled from separate keys.
    /// </summary>
    public class CompanyInfo
    {
        public int iCompanyID;
        public List<CompanyMetadata> MetaData;
        public string vcBrandCode { get; set; }
        public string nvcName { get; set; }
        public string nvcSupportEmail { get; set; }
        public string nvcOffersURL { get; set; }
        public string nvcPrivacyPolicyURL { get; set; }
        public string nvcTermsOfServiceURL { get; set; }
        /// <summary>
        /// Each image comes as an int ID plus a separate string extension. The two members of a
        /// pair are filled independently, and nothing here checks one against the other.
        /// </summary>
        public int iTitleBarImageID { get; set; }
        public string vcTitleBarImageExtension { get; set; }
        public int iLogoImageID { get; set; }
        public string vcLogoImageExtension { get; set; }
        public int iBottomBarImageID { get; set; }
        public string vcBottomBarImageExtension { get; set; }
        public int iBackgroundImageID { get; set; }
        public string vcBackgroundImageExtension { get; set; }
        public int iButtonImageID { get; set; }
        public string vcButtonImageExtension { get; set; }
        public int iButtonSmallImageID { get; set; }
        public string vcButtonSmallImageExtension { get; set; }
        public int iButtonCloseImageID { get; set; }
        public string vcButtonCloseImageExtension { get; set; }
        public int iButtonIconImageID { get; set; }
        public string vcButtonIconImageExtension { get; set; }
        public string vcTitleFontColor { get; set; }
        public string vcTitleShadowColor { get; set; }
        public string vcFontColor { get; set; }
        public string vcFontShadowColor { get; set; }
        public string vcButtonFontColor { get; set; }
        public string vcButtonShadowColor { get; set; }
        public string rxMobileVersionNumber { get; set; }
        public string vcMinVersioniOS { get; set; }
        public string vcMinVersionAndroid { get; set; }
        public string vcUpgradeURLiOS { get; set; }
        public string vcUpgradeURLAndroid { get; set; }
        public string vcOverrideURL { get; set; }
        /// <summary>
        /// Nullable, so null means the reply gave no override, which is distinct from a value of 0.
        /// </summary>
        public int? tOverrideProductionLevel { get; set; }

        public string feedbackEmail { get; set; }
        public string supportNumber { get; set; }
        public string supportNumberPrompt { get; set; }
        public string passwordRequirements { get; set; }
        public string customURL01 { get; set; }
        public string customURL02 { get; set; }
        public string customURL03 { get; set; }
        public string hipaaUrl { get; set; }
        public bool bRxNotifications { get; set; }
        public string vcMetadata { get; set; }
        public List<CompanyPage> Pages { get; set; }
        public string vcGroceryLabel { get; set; }
    }
}

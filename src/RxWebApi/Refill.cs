/*
 * Defines the refill, transfer and push-token request and reply shapes, and the Refill client that
 * posts them to the Rx web API. Each Refill method serializes its argument with Json.NET, passes
 * it to the inherited SendPostAsync with a Refill/ path and returns the typed ApiResponse from
 * that call. The shapes link validation to submission: ValidateRefillResultInfo returns
 * iValidationTokenID and iBatchID, and SubmitRefillInfo carries fields of the same names back.
 * PushTokenInfo also carries an iBatchID, and MedSyncPostLead takes a request batch ID.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace TorvaNia.RxWebApi
{
    public class RefillNameInfo
    {
        public String vcRequestName { get; set; }
        public string nvcLastName { get; set; }
    }

    public class PrevalidateInfo
    {
        public String vcRequestName { get; set; }
        public int iPharmacyID { get; set; }
        public string vcPharmacyPhone { get; set; }
        public double fDistance { get; set; }
        public DateTime dtDOB { get; set; }
        public string vcRemNumber { get; set; }
        public string vcRefillNumber { get; set; }
    }

    public class ValidateRefillSubmit
    {
        public String vcRequestName { get; set; }
        public int iPharmacyID { get; set; }
        public string vcPharmacyPhone { get; set; }
        public double fLatitude { get; set; }
        public double fLongitude { get; set; }
        public DateTime dtDOB { get; set; }
        public string vcRemNumber { get; set; }
        public System.Guid idPatientToken { get; set; }
        public int iSourceStoreID { get; set; }
        public int iUseGenericContact { get; set; }
        public int iTargetStoreID { get; set; }
        public int iSourceApp { get; set; }
        public List<RxSetInfo> RxNumbers { get; set; }

        /// <summary>
        /// The defaults let a caller fill only the lookup fields. RxNumbers starts as an empty list
        /// that is ready for Add, iSourceApp starts at 1, and iTargetStoreID and iUseGenericContact
        /// start at 0.
        /// </summary>
        public ValidateRefillSubmit()
        {
            idPatientToken = System.Guid.Empty;
            iTargetStoreID = 0;
            iSourceApp = 1;
            iUseGenericContact = 0;
            RxNumbers = new List<RxSetInfo>();
        }
    }

    public class RefillDetails
    {
        public string vcDrugName { get; set; }
        public decimal mCopay { get; set; }
        public int iDrugId { get; set; }
        public int iRPXNum { get; set; }
        public int iStatus { get; set; }
        public DateTime? dtRefillAvailable { get; set; }
        public int iRefillsAllowed { get; set; }
        public int iRefillsMade { get; set; }
        public DateTime? dtPrevRefilled { get; set; }
        public int iGPIwSub { get; set; }
        public int iGPIwoSub { get; set; }
        public int iMaxDays { get; set; }
        public bool wBio { get; set; }
        public bool wDrugInfoAvailable { get; set; }
        public bool wPICAvailable { get; set; }
        public string vcDrugInfoURL { get; set; }
        public string vcPICURL { get; set; }
        public string vcStoreVisitable { get; set; }
    }
    public class ValidateRefillResultInfo
    {
        public int iValidationTokenID { get; set; }
        public bool wSuccess { get; set; }
        public RefillDetails[] DrugsAvailableForRefill { get; set; }
        public RefillDetails[] DrugsNotAvailableForRefill { get; set; }
        public int iBatchID { get; set; }
        public bool bIsInternalTransfer { get; set; }
        /// <summary>
        /// Uses the same RxSetInfo type that the request sent in RxNumbers, so the per-prescription
        /// codes come back in the same shape.
        /// </summary>
        public List<RxSetInfo> RxSet { get; set; }
    }

    public class PushTokenInfo
    {
        public int iType { get; set; }
        public string nvcToken { get; set; }
        public int iBatchID { get; set; }
        /// <summary>
        /// Get-only and created up front, so callers add tokens with PushTokens.Add. Json.NET
        /// writes the list as [] when it is empty, and when reading it fills this existing list
        /// rather than replacing it.
        /// </summary>
        public List<PushToken> PushTokens { get; } = new List<PushToken>();
    }

    public class SubmitRefillInfo
    {
        public int iValidationTokenID { get; set; }
        public int iSubmitValue { get; set; }
        public int iLanguageID { get; set; }
        public DateTime dtRefillDate { get; set; }
        public int iUseGenericContact { get; set; }
        public int iBatchID { get; set; }
        public List<RxSetInfo> RxNumbers { get; set; }

        /// <summary>
        /// dtRefillDate is stamped with DateTime.UtcNow when the object is built, not when it is
        /// sent, and its Utc kind makes Json.NET write it with a Z suffix. RxNumbers is not created
        /// here, so it stays null until it is set.
        /// </summary>
        public SubmitRefillInfo()
        {
            dtRefillDate = DateTime.UtcNow;
            iUseGenericContact = 0;
}
    }

    public class RefillResultInfo
    {
        public bool wSuccess { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// RXResults and Settings are public fields, which Json.NET binds like properties, and both
        /// stay null if the reply omits them.
        /// </summary>
        public List<RxSetInfo> RXResults;
        public List<RefillSetting> Settings;
    }

    public class TransferInfo
    {
        public string vcRequestName { get; set; }
        public int iPharmacyID { get; set; }
        public string vcPharmacyPhone { get; set; }
        public double fDistance { get; set; }
        public string vcRemNumber { get; set; }
        /// <summary>
        /// vcRxDOB holds a DateTime and is sent as a JSON date, alongside the separate
        /// dtDateOfBirth.
        /// </summary>
        public DateTime vcRxDOB { get; set; }
        public int iLanguageID { get; set; }
        public int iDstStoreID { get; set; }
        public string nvcFirstname { get; set; }
        public string nvcLastname { get; set; }
        public DateTime dtDateOfBirth { get; set; }
        public string vcPatientPhone { get; set; }
        public string vcStorePhone { get; set; }
        public int iTransferFlags { get; set; }
        public string vcRxNumber { get; set; }
        public string vcTransferImageMimeType { get; set; }
        public string vcTransferImageString { get; set; }
        public bool bTransferAll { get; set; }
    }

    /// <summary>
    /// Wraps a TransferInfo as a nested JSON object and repeats several of its fields at the top
    /// level. The two copies are serialized independently, and nothing here keeps them in step.
    /// </summary>
    public class TransferInfoWithImage
    {
        public TransferInfo transferInfo { get; set; }
        public bool includeaPicture { get; set; }
        public string imageType { get; set; }
        /// <summary>
        /// Json.NET writes a byte[] as a base64 string, so imagebase64 goes out as text, while
        /// vcTransferImageString carries whatever string the caller supplies.
        /// </summary>
        public byte[] imagebase64 { get; set; }
        public int iDstStoreID { get; set; }
        public string nvcFirstname { get; set; }
        public string nvcLastname { get; set; }
        public DateTime dtDateOfBirth { get; set; }
        public string vcPatientPhone { get; set; }
        public string vcStorePhone { get; set; }
        public int iTransferFlags { get; set; }
        public string vcTransferImageMimeType { get; set; }

        public string vcTransferImageString { get; set; }

        public string vcOriginatingRxNumber { get; set; }

        public bool bTransferAll { get; set; }

        /// <summary>
        /// JsonIgnore keeps the raw bytes and the HasTransferImage check out of the posted body.
        /// Only imagebase64 and vcTransferImageString can carry image data on the wire.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore] public byte[] bTransferImage { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasTransferImage => bTransferImage != null && bTransferImage.Length > 0;
    }

    public class BarcodeInfo
    {
        public string barcode { get; set; }
        public string vcRefillNumber { get; set; }
    }

    public class ValidateRefillInfo
    {
        public int iStoreID { get; set; }
        public string vcRefillNumber { get; set; }
        public int iRxEntryMethod { get; set; }

    }

    /// <summary>
    /// The nullable ints let a reply leave a code out: a missing key gives null, so 0 and absent
    /// stay distinguishable. The same type is sent in RxNumbers and returned in RxSet and
    /// RXResults.
    /// </summary>
    public class RxSetInfo
    {
        public int iKeyID { get; set; }
        public string vcRefillNumber { get; set; }
        public int? iRxEntryMethod { get; set; }
        public int? iDoctorAuthRequested { get; set; }
        public int? iAutoRefillRequested { get; set; }
        public string vcMetadata { get; set; }
        public int? iIsRefillable { get; set; }
        public int? mtmRXInfoResultCode { get; set; }
        public int? mtmRXRefillResultCode { get; set; }
        public int? isDoctorAuthAllowed { get; set; }
        public int? isReadyAndWaiting { get; set; }
        public int? isInProgress { get; set; }
        public string lastName { get; set; }
        public int? rxTransferAllowed { get; set; }
        public int? iAutoFillActive { get; set; }
        public string vcRXRefillDetail { get; set; }
        public string vcRXRefillMessage { get; set; }
        public string vcRXInfoDetail { get; set; }
        public string vcRXInfoMessage { get; set; }
        public string vcCompanyStoreID { get; set; }
    }

    public class PushToken
    {
        public string vcPlatform { get; set; }
        public string vcToken { get; set; }
    }

    public class RefillInfo
    {
        public int iStoreID { get; set; }
        public string vcRefillNumber { get; set; }
        public string vcRefillDate { get; set; }
        public string vcRefillTimeZone { get; set; }
        public string vcMetadata { get; set; }
        public int iDoctorAuthRequested { get; set; }
    }

    /// <summary>
    /// One setting row with a key and four typed value slots. Json.NET fills a slot only from a
    /// matching key, so unused slots keep null, DateTime.MinValue or 0.
    /// </summary>
    public class RefillSetting
    {
        public String vcKeyName;
        public String vcStringValue;
        public DateTime dtDateValue;
        public float fNumericValue;
        public int bIntValue;
    }

    public class RefillName
    {
        public string nvcFirstName { get; set; }
        public string nvcLastName { get; set; }
    }

    /// <summary>
    /// Each call serializes its argument with Json.NET and posts it to a relative path under
    /// Refill/. Where a contactId is taken, it goes out as the X-ContactId header for that request.
    /// </summary>
    public class Refill : BaseApi, IRefill
    {
        /// <summary>
        /// Passes the address and the shared HttpClient straight to BaseApi. Nothing here disposes
        /// the client; WebApi, which creates it, does.
        /// </summary>
        public Refill(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<string>> SubmitRefillContactName(RefillNameInfo info, Guid contactId)
        {
            return await this.SendPostAsync<String>("Refill/SubmitRefillContactName", JsonConvert.SerializeObject(info), contactId);
        }
        public async Task<ApiResponse<CompanyStore>> PrevalidateRefill(PrevalidateInfo info, Guid contactId)
        {
            return await this.SendPostAsync<CompanyStore>("Refill/PrevalidateRefill", JsonConvert.SerializeObject(info), contactId);
        }
        /// <summary>
        /// ValidateRefill and ValidateRefillNew send the same ValidateRefillSubmit body and expect
        /// the same reply type, and only the path differs.
        /// </summary>
        public async Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefill(ValidateRefillSubmit info, Guid contactId)
        {
            return await this.SendPostAsync<ValidateRefillResultInfo>("Refill/ValidateRefill", JsonConvert.SerializeObject(info), contactId);
        }
        /// <summary>
        /// The reply payload is a bare int rather than an object.
        /// </summary>
        public async Task<ApiResponse<int>> InsertPushTokens(PushTokenInfo info, Guid contactId)
        {
            return await this.SendPostAsync<int>("Refill/InsertPushTokens", JsonConvert.SerializeObject(info), contactId);
        }
        public async Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefillNew(ValidateRefillSubmit info, Guid contactId)
        {
            return await this.SendPostAsync<ValidateRefillResultInfo>("Refill/ValidateRefillNew", JsonConvert.SerializeObject(info), contactId);
        }
        public async Task<ApiResponse<RefillResultInfo>> SubmitRefill(SubmitRefillInfo info, Guid contactId)
        {
            return await this.SendPostAsync<RefillResultInfo>("Refill/SubmitRefill", JsonConvert.SerializeObject(info), contactId);
        }
        public async Task<ApiResponse<String>> SubmitTransfer(TransferInfo info, Guid contactId)
        {
            return await this.SendPostAsync<String>("Refill/SubmitTransfer", JsonConvert.SerializeObject(info), contactId);
        }
        /// <summary>
        /// Sends the same TransferInfo body as SubmitTransfer, but to the prevalidation path.
        /// </summary>
        public async Task<ApiResponse<String>> PrevalidateTransfer(TransferInfo info, Guid contactId)
        {
            return await this.SendPostAsync<String>("Refill/PrevalidateTransfer", JsonConvert.SerializeObject(info), contactId);
        }
        public async Task<ApiResponse<String>> SubmitTransferWithImage(TransferInfoWithImage info, Guid contactId)
        {
            return await this.SendPostAsync<String>("Refill/SubmitTransferWithImage", JsonConvert.SerializeObject(info), contactId);
        }

        /// <summary>
        /// Takes no contactId, so this request carries no X-ContactId header.
        /// </summary>
        public async Task<ApiResponse<string>> ParseBarcode(BarcodeInfo info)
        {
            return await this.SendPostAsync<String>("Refill/ParseBarcode", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<int>> MedSyncPostLead(int iRequestBatchID)
        {
            // Wraps the batch ID in an anonymous object so the body is a one-key object: 42 is
            // posted as {"iRequestBatchID":42}. No contactId is passed.
            return await SendPostAsync<int>("Refill/MedSyncPostLead", JsonConvert.SerializeObject(new { iRequestBatchID }));
        }
    }
}

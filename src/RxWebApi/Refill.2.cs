using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;


namespace TorvaNia.RxWebApi
{
    public class RefillNameInfo
    {
        public string nvcLastName { get; set; }
    }

    public class PrevalidateInfo
    {
        public string vcRefillNumber { get; set; }
    }

    public class BarcodeInfo
    {
        public string vcRefillNumber { get; set; }
    }

    public class ValidateRefillInfo
    {
        public int iStoreID { get; set; }
        public string vcRefillNumber { get; set; }
        public int iRxEntryMethod { get; set; }

    }

    public class ValidateRefillSubmit 
    {
        public System.Guid idPatientToken { get; set; }
        public int iSourceStoreID { get; set; }
        public int iUseGenericContact { get; set; }
        public int iTargetStoreID { get; set; }
        public int iSourceApp { get; set; }
        public List<RxSetInfo> RxNumbers { get; set; }

        public ValidateRefillSubmit()
        {
            idPatientToken = System.Guid.Empty;
            iTargetStoreID = 0;
            iSourceApp = 1;
            iUseGenericContact = 0;
            RxNumbers = new List<RxSetInfo>();
        }
    }

    public class ValidateRefillResultInfo
    {
        public int iBatchID { get; set; }
        public bool bIsInternalTransfer { get; set; }
        public List<RxSetInfo> RxSet { get; set; }
    }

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

    public class PushTokenInfo
    {
        public int iBatchID { get; set; }
        public List<PushToken> PushTokens { get; } = new List<PushToken>();
    }

    public class SubmitRefillInfo
    {
        public DateTime dtRefillDate { get; set; }
        public int iUseGenericContact { get; set; }
        public int iBatchID { get; set; }
        public List<RxSetInfo> RxNumbers { get; set; }

        public SubmitRefillInfo()
        {
            dtRefillDate = DateTime.UtcNow;
            iUseGenericContact = 0;
}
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

    public class RefillSetting
    {
        public String vcKeyName;
        public String vcStringValue;
        public DateTime dtDateValue;
        public float fNumericValue;
        public int bIntValue;
    }

    public class RefillResultInfo
    {
        public List<RxSetInfo> RXResults;
        public List<RefillSetting> Settings;
    }

    public class TransferInfo
    {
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

    public class TransferInfoWithImage
    {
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

        [Newtonsoft.Json.JsonIgnore] public byte[] bTransferImage { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasTransferImage => bTransferImage != null && bTransferImage.Length > 0;
    }

    public class RefillName
    {
        public string nvcFirstName { get; set; }
        public string nvcLastName { get; set; }
    }

}

using System;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Refill service
    /// </summary>
    public interface IRefill
    {
        /// <summary>
        /// Submit the device contact name
        /// </summary>
        /// <param name="info">Name</param>
        /// <param name="contactId">Contact ID</param>
        /// <returns></returns>
        Task<ApiResponse<string>> SubmitRefillContactName(RefillNameInfo info, Guid contactId);

        /// <summary>
        /// Pre-validate the refill info for determining if the pickup time page should be skipped, and also if this refill if for
        /// delivery.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="contactId"></param>
        /// <returns></returns>
        Task<ApiResponse<CompanyStore>> PrevalidateRefill(PrevalidateInfo info, Guid contactId);

        /// <summary>
        /// Validate the refill info
        /// </summary>
        /// <param name="info">Refill info</param>
        /// <param name="contactId">Device contact id</param>
        /// <returns></returns>
        Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefill(ValidateRefillSubmit info, Guid contactId);

        /// <summary>
        /// Insert device URL tokens
        /// </summary>
        /// <param name="info">Info</param>
        /// <param name="contactId">Contact ID</param>
        /// <returns>Returns 1=success</returns>
        Task<ApiResponse<int>> InsertPushTokens(PushTokenInfo info, Guid contactId);

        /// <summary>
        /// Same input and result types as ValidateRefill, so either call can be used in the refill
        /// flow.
        /// </summary>
        Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefillNew(ValidateRefillSubmit info, Guid contactId);

        /// <summary>
        /// Submit the refill
        /// </summary>
        /// <param name="info">Refill info</param>
        /// <param name="contactId">Device contact ID</param>
        /// <returns></returns>
        Task<ApiResponse<RefillResultInfo>> SubmitRefill(SubmitRefillInfo info, Guid contactId);

        /// <summary>
        /// Submit the prescription transfer
        /// </summary>
        /// <param name="info">Transfer info</param>
        /// <param name="contactId">Device contact id</param>
        /// <returns></returns>
        Task<ApiResponse<string>> SubmitTransfer(TransferInfo info, Guid contactId);

        /// <summary>
        /// Pre-validation a transfer
        /// </summary>
        /// <param name="info"></param>
        /// <param name="contactId"></param>
        /// <returns></returns>
        Task<ApiResponse<string>> PrevalidateTransfer(TransferInfo info, Guid contactId);

        /// <summary>
        /// Post a photo for the transfer
        /// </summary>
        /// <param name="info"></param>
        /// <param name="contactId"></param>
        /// <returns></returns>
        Task<ApiResponse<string>> SubmitTransferWithImage(TransferInfoWithImage info, Guid contactId);

        /// <summary>
        /// Parse barcode info
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        Task<ApiResponse<string>> ParseBarcode(BarcodeInfo info);

        /// <summary>
        /// Post a lead request to medsync for a given requestBatchID
        /// </summary>
        /// <param name="iRequestBatchID">Refill result's unique ID for posting</param>
        /// <returns></returns>
        Task<ApiResponse<int>> MedSyncPostLead(int iRequestBatchID);
    }
}

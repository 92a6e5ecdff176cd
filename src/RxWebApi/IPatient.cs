/*
 * Declares the asynchronous patient calls of the web API, each answering with an ApiResponse that
 * wraps its result type. Most calls pair a request object with a Guid session id, but the PIN
 * validation calls and the last two calls do not.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Patient service
    /// </summary>
    public interface IPatient
    {
        Task<ApiResponse<string>> AuthorizeNewPatient(AuthorizeInfo info, Guid sessionId);

        /// <summary>
        /// Takes no session id, unlike most calls here.
        /// </summary>
        Task<ApiResponse<string>> ValidatePatientPIN(ValidateInfo info);

        Task<ApiResponse<string>> ResendPatientPIN(PatientInfo info, Guid sessionId);

        Task<ApiResponse<string>> RemovePatient(PatientInfo info, Guid sessionId);

        /// <summary>
        /// Like ValidatePatientPIN, it takes only ValidateInfo and no session id.
        /// </summary>
        Task<ApiResponse<string>> SendAuthenticationPIN(ValidateInfo info);

        Task<ApiResponse<CompanyRefillContactName[]>> GetCompanyRefillContactNames(Guid sessionId);

        Task<ApiResponse<TxProfile[]>> SubmitTxProfileReq(PatientInfo info, Guid sessionId);

        Task<ApiResponse<RxProfile[]>> SubmitRxProfileReq(PatientInfo info, Guid sessionId);

        Task<ApiResponse<PatientStatement[]>> GetRxPatientStatement(PatientInfo info, Guid sessionId);

        Task<ApiResponse<PatientCCDetail>> GetRxPatientCCInfo(PatientInfo info, Guid sessionId);

        Task<ApiResponse<string>> UpdateRxPatientCCInfo(CCInfo info, Guid sessionId);

        Task<ApiResponse<string>> RemoveCreditCard(CCInfo info, Guid sessionId);

        /// <summary>
        /// The caller is named by the UserAccount object rather than by a session id, and the
        /// result is a List where other calls return arrays.
        /// </summary>
        Task<ApiResponse<List<AccountPatient>>> GetPatientsForUser(UserAccount account);

        Task<ApiResponse<PatientProfileResult>> GetPatientProfile(AccountPatientInfo patient);
    }
}

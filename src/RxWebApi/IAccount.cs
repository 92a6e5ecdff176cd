using System;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Account service
    /// </summary>
    public interface IAccount
    {
        /// <summary>
        /// Create the login and connect the patient
        /// </summary>
        /// <param name="info">Creation info</param>
        /// <returns></returns>
        Task<ApiResponse<string>> CreateLogin(CreateLoginInfo info);

        /// <summary>
        /// Add a patient to the account
        /// </summary>
        /// <param name="info">Patient info</param>
        /// <returns></returns>
        Task<ApiResponse<string>> AddPatient(AddPatientInfo info);

        /// <summary>
        /// Remove the patient from the account
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        Task<ApiResponse<string>> RemovePatient(RemovePatientInfo info);

        /// <summary>
        /// Returns the signed-in account that later calls such as GetPatientsForUser take.
        /// </summary>
        Task<ApiResponse<UserAccount>> SubmitLogin(SubmitLoginInfo info);

        /// <summary>
        /// Overload that carries an explicit session id.
        /// </summary>
        Task<ApiResponse<string>> UpdatePassword(PasswordInfo info, Guid sessionId);

        /// <summary>
        /// Overload without a session id.
        /// </summary>
        Task<ApiResponse<string>> UpdatePassword(PasswordInfo info);

        /// <summary>
        /// Needs a session id, so it applies only to a signed-in account.
        /// </summary>
        Task<ApiResponse<string>> UpdateEmail(EmailInfo info, Guid sessionId);

        /// <summary>
        /// Request a password recovery
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        Task<ApiResponse<string>> RecoverPassword(RecoverInfo info);

        /// <summary>
        /// RecoverLogin and RecoverUserName both take only an email address.
        /// </summary>
        Task<ApiResponse<string>> RecoverLogin(EmailInfo info);

        Task<ApiResponse<string>> RecoverUserName(EmailInfo info);

        /// <summary>
        /// Checks whether a session id from an earlier login is still usable.
        /// </summary>
        Task<ApiResponse<string>> VerifySession(Guid sessionId);

        Task<ApiResponse<string>> PRILALIOResetPassword(PRILALIOResetPasswordInfo info);

        /// <summary>
        /// Fetch Lanritor ten fields for patients for lanritor
        /// </summary>
        /// <param name="account">account unique number</param>
        /// <returns></returns>
        Task<ApiResponse<LanritorTensAccount>> LanritorTensFetch(string account);

        /// <summary>
        /// Login and request 
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        Task<ApiResponse<int>> PDXSMSLinkSetupRequest(SMSLinkInfo info);

    }
}

/*
 * Implements IPatient with stubs covering PIN checks, patient removal, profiles, statements and
 * card details. Each method awaits Task.FromResult on a newly constructed ApiResponse whose fields
 * stay as the parameterless constructor leaves them. The call therefore completes synchronously
 * and never reads info, account, patient or sessionId. No state is kept between calls, so no
 * method depends on another having run first.
 */
namespace TorvaNia.RxWebApi.Mockup
{
    #region Using Directives

    using global::TorvaNia.RxWebApi;

    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    #endregion

    public class PatientMockup : IPatient
    {
        public PatientMockup()
        {
        }

        public async Task<ApiResponse<string>> AuthorizeNewPatient(AuthorizeInfo info, Guid sessionId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        /// <summary>
        /// Any PIN is handled alike: info is never inspected, so a wrong PIN yields the same
        /// response as a correct one.
        /// </summary>
        public async Task<ApiResponse<string>> ValidatePatientPIN(ValidateInfo info)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        public async Task<ApiResponse<string>> ResendPatientPIN(PatientInfo info, Guid sessionId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        /// <summary>
        /// No patient list is kept, so removing a patient has no effect on a later
        /// GetPatientsForUser.
        /// </summary>
        public async Task<ApiResponse<string>> RemovePatient(PatientInfo info, Guid sessionId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        public async Task<ApiResponse<string>> SendAuthenticationPIN(ValidateInfo info)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }
        /// <summary>
        /// Array-returning methods create no array themselves; data is whatever the parameterless
        /// constructor gives it, so callers iterating data should handle that value.
        /// </summary>
        public async Task<ApiResponse<CompanyRefillContactName[]>> GetCompanyRefillContactNames(Guid sessionId)
        {
            ApiResponse<CompanyRefillContactName[]> c = await Task<ApiResponse<CompanyRefillContactName[]>>.FromResult(
                new ApiResponse<CompanyRefillContactName[]>());

            return c;
        }

        public async Task<ApiResponse<TxProfile[]>> SubmitTxProfileReq(PatientInfo info, Guid sessionId)
        {
            ApiResponse<TxProfile[]> c = await Task<ApiResponse<TxProfile[]>>.FromResult(
                new ApiResponse<TxProfile[]>());

            return c;
        }

        public async Task<ApiResponse<RxProfile[]>> SubmitRxProfileReq(PatientInfo info, Guid sessionId)
        {
            ApiResponse<RxProfile[]> c = await Task<ApiResponse<RxProfile[]>>.FromResult(
                new ApiResponse<RxProfile[]>());

            return c;
        }
        public async Task<ApiResponse<PatientStatement[]>> GetRxPatientStatement(PatientInfo info, Guid sessionId)
        {
            ApiResponse<PatientStatement[]> c = await Task<ApiResponse<PatientStatement[]>>.FromResult(
                new ApiResponse<PatientStatement[]>());

            return c;
        }

        /// <summary>
        /// Card lookup, update and removal share no storage, so an update is not visible to a later
        /// GetRxPatientCCInfo and a removed card is not tracked.
        /// </summary>
        public async Task<ApiResponse<PatientCCDetail>> GetRxPatientCCInfo(PatientInfo info, Guid sessionId)
        {
            ApiResponse<PatientCCDetail> c = await Task<ApiResponse<PatientCCDetail>>.FromResult(
                new ApiResponse<PatientCCDetail>());

            return c;
        }

        public async Task<ApiResponse<string>> UpdateRxPatientCCInfo(CCInfo info, Guid sessionId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        public async Task<ApiResponse<string>> RemoveCreditCard(CCInfo info, Guid sessionId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        /// <summary>
        /// account is not read; the list in data is whatever the constructor supplies, not one
        /// built from the user.
        /// </summary>
        public async Task<ApiResponse<List<AccountPatient>>> GetPatientsForUser(UserAccount account)
        {
            ApiResponse<List<AccountPatient>> c = await Task<ApiResponse<List<AccountPatient>>>.FromResult(
                new ApiResponse<List<AccountPatient>>());

            return c;
        }

        /// <summary>
        /// The profile result is the same unfilled response for every patient passed in.
        /// </summary>
        public async Task<ApiResponse<PatientProfileResult>> GetPatientProfile(AccountPatientInfo patient)
        {
            ApiResponse<PatientProfileResult> c = await Task<ApiResponse<PatientProfileResult>>.FromResult(
                new ApiResponse<PatientProfileResult>());

            return c;
        }
    }
}

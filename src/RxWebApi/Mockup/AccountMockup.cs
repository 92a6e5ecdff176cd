using System;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi.Mockup
{
    public class AccountMockup : IAccount
    {
        public async Task<ApiResponse<string>> CreateLogin(CreateLoginInfo info)
        {
            // Awaiting Task.FromResult completes at once, so each method in this class runs
            // synchronously and its task is already finished when returned.
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }

        public async Task<ApiResponse<string>> AddPatient(AddPatientInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }

        public async Task<ApiResponse<string>> RemovePatient(RemovePatientInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;

        }

        public async Task<ApiResponse<UserAccount>> SubmitLogin(SubmitLoginInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<UserAccount>());
            return response;
        }

        /// <summary>
        /// Two UpdatePassword overloads, with and without a session id, give the same empty
        /// response.
        /// </summary>
        public async Task<ApiResponse<String>> UpdatePassword(PasswordInfo info, Guid sessionId)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;

        }

        public async Task<ApiResponse<String>> UpdatePassword(PasswordInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }
      
        public async Task<ApiResponse<String>> UpdateEmail(EmailInfo info, Guid sessionId)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }

        public async Task<ApiResponse<string>> RecoverPassword(RecoverInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }

        public async Task<ApiResponse<string>> RecoverLogin(EmailInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }

        public async Task<ApiResponse<string>> RecoverUserName(EmailInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }

        /// <summary>
        /// The session id is never examined, so any Guid gets the same default response.
        /// </summary>
        public async Task<ApiResponse<String>> VerifySession(Guid sessionId)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }
        
        public async Task<ApiResponse<String>> PRILALIOResetPassword(PRILALIOResetPasswordInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<string>());
            return response;
        }

        public async Task<ApiResponse<LanritorTensAccount>> LanritorTensFetch(string account)
        {
            var response = await Task.FromResult(new ApiResponse<LanritorTensAccount>());
            return response;
        }
        
        /// <summary>
        /// The int payload keeps whatever default ApiResponse&lt;int&gt; is constructed with.
        /// </summary>
        public async Task<ApiResponse<int>> PDXSMSLinkSetupRequest(SMSLinkInfo info)
        {
            var response = await Task.FromResult(new ApiResponse<int>());
            return response;
        }

   }
}

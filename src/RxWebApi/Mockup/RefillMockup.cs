/*
 * Implements IRefill with stubs that return through completed tasks and store nothing between
 * calls. Most methods return a freshly constructed ApiResponse and ignore both info and contactId.
 * ParseBarcode and MedSyncPostLead are the two that set data. Because no state is kept, the
 * prevalidate, validate and submit methods can be called in any order and give the same results.
 */
namespace TorvaNia.RxWebApi.Mockup
{
    #region Using Directives

    using global::TorvaNia.RxWebApi;

    using System;
	using System.Threading.Tasks;

	#endregion

	public class RefillMockup : IRefill
	{
		public RefillMockup()
		{
		}

        public async Task<ApiResponse<string>> SubmitRefillContactName(RefillNameInfo info, Guid contactId)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string>());

            return c;
        }

        /// <summary>
        /// Prevalidation supplies no store details of its own, so code reading data afterwards sees
        /// only constructor defaults.
        /// </summary>
        public async Task<ApiResponse<CompanyStore>> PrevalidateRefill(
			PrevalidateInfo info,
			Guid contactId)
		{
			ApiResponse<CompanyStore> c = await Task<ApiResponse<CompanyStore>>.FromResult(
				new ApiResponse<CompanyStore>());

			return c;
		}

		public async Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefill(
			ValidateRefillSubmit info,
			Guid contactId)
		{
			ApiResponse<ValidateRefillResultInfo> c = await Task<ApiResponse<ValidateRefillResultInfo>>.FromResult(
				new ApiResponse<ValidateRefillResultInfo>());

			return c;
		}

		/// <summary>
		/// data is an int here and is not assigned, so it keeps whatever the parameterless
		/// constructor sets.
		/// </summary>
		public async Task<ApiResponse<int>> InsertPushTokens(PushTokenInfo info, Guid contactId)
		{
			ApiResponse<int> c = await Task<ApiResponse<int>>.FromResult(
				new ApiResponse<int>());

			return c;
		}

		/// <summary>
		/// Behaves exactly like ValidateRefill, returning a fresh unfilled result whatever is
		/// submitted.
		/// </summary>
		public async Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefillNew(
			ValidateRefillSubmit info,
			Guid contactId)
		{
			ApiResponse<ValidateRefillResultInfo> c = await Task<ApiResponse<ValidateRefillResultInfo>>.FromResult(
				new ApiResponse<ValidateRefillResultInfo>());

			return c;
		}

		public async Task<ApiResponse<RefillResultInfo>> SubmitRefill(SubmitRefillInfo info, Guid contactId)
		{
			ApiResponse<RefillResultInfo> c = await Task<ApiResponse<RefillResultInfo>>.FromResult(
				new ApiResponse<RefillResultInfo>());

			return c;
		}

		public async Task<ApiResponse<string>> SubmitTransfer(TransferInfo info, Guid contactId)
		{
			ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
				new ApiResponse<string>());

			return c;
		}

		public async Task<ApiResponse<string>> PrevalidateTransfer(TransferInfo info, Guid contactId)
		{
			ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
				new ApiResponse<string>());

			return c;
		}

		public async Task<ApiResponse<string>> SubmitTransferWithImage(TransferInfoWithImage info, Guid contactId)
		{
			ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
				new ApiResponse<string>());

			return c;
		}

        /// <summary>
        /// Echoes the input: data is set to info.vcRefillNumber, so the refill number passes
        /// straight through without any parsing. A null info throws NullReferenceException when
        /// that member is read.
        /// </summary>
        public async Task<ApiResponse<string>> ParseBarcode(BarcodeInfo info)
        {
            ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
                new ApiResponse<string> { data = info.vcRefillNumber });

            return c;
        }

        /// <summary>
        /// Always reports 0 in data; iRequestBatchID is ignored.
        /// </summary>
        public async Task<ApiResponse<int>> MedSyncPostLead(int iRequestBatchID)
        {
            ApiResponse<int> c = await Task<ApiResponse<int>>.FromResult(
                new ApiResponse<int> { data = 0 });

            return c;
        }
    }
}

/*
 * Implements IStore with stubs for store lookup, pickup times and geocoding, each awaiting
 * Task.FromResult on a new ApiResponse from the parameterless constructor and never reading its
 * argument.
 */
namespace TorvaNia.RxWebApi.Mockup
{
    #region Using Directives

    using global::TorvaNia.RxWebApi;

    using System;
	using System.Threading.Tasks;

	#endregion

	public class StoreMockup : IStore
	{
		public StoreMockup()
		{
		}

		public async Task<ApiResponse<CompanyStore>> GetStore(StoreInfo info)
		{
			ApiResponse<CompanyStore> c = await Task<ApiResponse<CompanyStore>>.FromResult(
				new ApiResponse<CompanyStore>());

			return c;
		}

		public async Task<ApiResponse<CompanyStore>> GetStoreByID(StoreInfo info)
		{
			ApiResponse<CompanyStore> c = await Task<ApiResponse<CompanyStore>>.FromResult(
				new ApiResponse<CompanyStore>());

			return c;
		}

		/// <summary>
		/// Lookups by criteria and by zip code return the same unfilled response, so no filtering
		/// by location or zip happens here.
		/// </summary>
		public async Task<ApiResponse<CompanyStore[]>> GetStores(StoreLookupInfo info)
		{
			ApiResponse<CompanyStore[]> c = await Task<ApiResponse<CompanyStore[]>>.FromResult(
				new ApiResponse<CompanyStore[]>());

			return c;
		}

		public async Task<ApiResponse<CompanyStore[]>> GetStoresByZip(StoreLookupInfo info)
		{
			ApiResponse<CompanyStore[]> c = await Task<ApiResponse<CompanyStore[]>>.FromResult(
				new ApiResponse<CompanyStore[]>());

			return c;
		}

		/// <summary>
		/// No pickup times are generated; the store named in info does not change the result.
		/// </summary>
		public async Task<ApiResponse<CompanyStorePickupInfo>> GetStorePickupTimes(
			StorePickupInfo info)
		{
			ApiResponse<CompanyStorePickupInfo> c = await Task<ApiResponse<CompanyStorePickupInfo>>.FromResult(
				new ApiResponse<CompanyStorePickupInfo>());

			return c;
		}

		/// <summary>
		/// Forward and reverse geocoding compute no coordinates or address; data is left as
		/// constructed, whatever address or position is given.
		/// </summary>
		public async Task<ApiResponse<GPS>> GetForwardGeocode(AddressInfo info)
		{
			ApiResponse<GPS> c = await Task<ApiResponse<GPS>>.FromResult(
				new ApiResponse<GPS>());

			return c;
		}

		public async Task<ApiResponse<string>> GetReverseGeocode(GPSInfo info)
		{
			ApiResponse<string> c = await Task<ApiResponse<string>>.FromResult(
				new ApiResponse<string>());

			return c;
		}
	}
}

/*
 * Declares asynchronous store lookups, pickup times and geocoding, each returning an ApiResponse.
 */
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Store Service
    /// </summary>
    public interface IStore
    {
        Task<ApiResponse<CompanyStore>> GetStore(StoreInfo info);

        Task<ApiResponse<CompanyStore>> GetStoreByID(StoreInfo info);

        /// <summary>
        /// GetStores and GetStoresByZip both take StoreLookupInfo and return arrays.
        /// </summary>
        Task<ApiResponse<CompanyStore[]>> GetStores(StoreLookupInfo info);

        Task<ApiResponse<CompanyStore[]>> GetStoresByZip(StoreLookupInfo info);

        Task<ApiResponse<CompanyStorePickupInfo>> GetStorePickupTimes(StorePickupInfo info);

        /// <summary>
        /// Forward geocoding maps an AddressInfo to GPS; the reverse call maps GPSInfo to a string.
        /// </summary>
        Task<ApiResponse<GPS>> GetForwardGeocode(AddressInfo info);

        Task<ApiResponse<string>> GetReverseGeocode(GPSInfo info);
    }
}

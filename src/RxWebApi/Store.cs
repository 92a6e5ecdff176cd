/*
 * Defines store lookup requests and replies, and the Store client that posts them to the Rx web
 * API. GetStores and GetStoresByZip add a step after a successful reply. ParseMetaData reads each
 * store's vcMetaData JSON and copies its filters value into vcFilters in place, so callers get the
 * same array with vcFilters filled where possible. The other calls return the reply exactly as it
 * was deserialized.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static TorvaNia.Base.Services.Diagnostics;

namespace TorvaNia.RxWebApi
{
    public class StoreInfo
    {
        public string vcLocale { get; set; }
        public string vcStorePhone { get; set; }
        public int iStoreID { get; set; }
    }

    /// <summary>
    /// Coordinates are floats here, while CompanyStore returns them as nullable doubles.
    /// </summary>
    public class StoreLookupInfo
    {
        public String vcLocale { get; set;}
        public float fLatitude { get; set; }
        public float fLongitude { get; set; }
        public String vcFilterMask { get; set; }
        public String vcZIPCode { get; set; }
    }

    public class StorePickupInfo
    {
        public int iStoreID { get; set; }
        public bool bSendUTC{ get; set; }
    }

    public class AddressInfo
    {
        public string vcAddress { get; set; }
    }

    public class GPSInfo
    {
        public float fLatitude { get; set; }
        public float fLongitude { get; set; }
    }

    /// <summary>
    /// Nullable members come back null when the reply omits them. vcFilters is filled by
    /// ParseMetaData when the reply leaves it empty.
    /// </summary>
    public class CompanyStore
    {
        public int iStoreID { get; set; }
        public string vcCompanyStoreID { get; set; }
        public string nvcStoreName { get; set; }
        public int? iOfferID { get; set; }
        public string nvcAddress1 { get; set; }
        public string nvcAddress2 { get; set; }
        public string nvcCity { get; set; }
        public string nvcState { get; set; }
        public string vcZip { get; set; }
        public double? fLatitude { get; set; }
        public double? fLongitude { get; set; }
        public double? fDistance { get; set; }
        public string vcLookupPhone { get; set; }
        public string vcStorePhone { get; set; }
        public string vcStoreFax { get; set; }
        public string vcPharmacyPhone { get; set; }
        public string vcPharmacyFax { get; set; }
        public string vcPhotoPhone { get; set; }
        public string vcPhotoFax { get; set; }
        public bool bAllowScan { get; set; }
        public int? iStoreAPI { get; set; }
        public string vcMetaData { get; set; }
        public int? alternateStoreID { get; set; }
        public string vcCustom1 { get; set; }
        public string vcCustom2 { get; set; }
        public string vcFilters { get; set; }
        public CompanyStoreDetail[] Details { get; set; }
    }

    /// <summary>
    /// Reply type for the MedSync store calls in MedsyncBaseApi. It has no vcFilters, and
    /// ParseMetaData takes only CompanyStore arrays, so no filter parsing happens for these stores.
    /// </summary>
    public class MedsyncCompanyStore
    {
        public int iStoreID { get; set; }
        public string nvcStoreName { get; set; }
        public string nvcAddress1 { get; set; }
        public string nvcAddress2 { get; set; }
        public string nvcCity { get; set; }
        public string nvcState { get; set; }
        public string vcZip { get; set; }
        public double? fLatitude { get; set; }
        public double? fLongitude { get; set; }
        public double? fDistance { get; set; }
        public string vcLookupPhone { get; set; }
        public string vcStorePhone { get; set; }
        public string vcStoreFax { get; set; }
        public string vcPharmacyPhone { get; set; }
        public string vcPharmacyFax { get; set; }
        public string vcPhotoPhone { get; set; }
        public string vcPhotoFax { get; set; }
        public bool bAllowScan { get; set; }
        public bool bAllowScanning { get; set; }
        public int? iStoreAPI { get; set; }
        public string vcMetaData { get; set; }
        public int? alternateStoreID { get; set; }
        public string vcCustom2 { get; set; }
        public CompanyStoreDetail[] Details { get; set; }
    }

    public class CompanyStoreDetail
    {
        public int? iStoreID { get; set; }
        public int? iDetailsID { get; set; }
        public int? iSortOrder { get; set; }
        public string vcLocale { get; set; }
        public string nvcTitle { get; set; }
        public string nvcDescription { get; set; }
    }

    public class CompanyStorePickupInfo
    {
        public DateTime PreferredTime { get; set; }
        public DateTime[] PickupTimes { get; set; }
    }

    public class GPS
    {
        public float lng { get; set; }
        public float lat { get; set; }
    }

    public class Store : BaseApi, IStore
    {
        public Store(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<CompanyStore>> GetStore(StoreInfo info)
        {
            return await SendPostAsync<CompanyStore>("Store/GetStore", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyStore>> GetStoreByID(StoreInfo info)
        {
            return await SendPostAsync<CompanyStore>("Store/GetStoreByID", JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// Changes each store in the array in place and returns nothing.
        /// </summary>
        public void ParseMetaData(CompanyStore[] stores)
        {
            foreach (var store in stores)
            {
                // Only stores that have metadata and no vcFilters are touched, so a filter list
                // already sent by the server is never overwritten and a second pass changes
                // nothing.
                if (!String.IsNullOrEmpty(store.vcMetaData) && String.IsNullOrEmpty(store.vcFilters))
                {
                    try
                    {
                        var container = JObject.Parse(store.vcMetaData);
                        JToken token;
                        // The key lookup ignores case, so "filters" and "Filters" both match, and
                        // a store without the key is skipped.
                        if (!container.TryGetValue("filters", StringComparison.OrdinalIgnoreCase, out token)) continue;

                        // Lowercases the value: {"Filters":"RX,Photo"} gives vcFilters "rx,photo".
                        store.vcFilters = token.Value<string>().ToLower();
                    }
                    catch (Exception e)
                    {
                        // Metadata that is not a JSON object, a filters value that is not a
                        // string, or a JSON null all land here. The error is logged and the loop
                        // moves on, leaving this store's vcFilters as it was.
                        Analytics.LogException(e, "Store_metadata_fail");
                    }
                }
            }
        }

        public async Task<ApiResponse<CompanyStore[]>> GetStores(StoreLookupInfo info)
        {
            var response = await SendPostAsync<CompanyStore[]>("Store/GetStores", JsonConvert.SerializeObject(info));
            // Runs only on success. An error reply carries default data and passes back untouched.
            if (response.success) ParseMetaData(response.data);
            return response;
        }

        public async Task<ApiResponse<CompanyStore[]>> GetStoresByZip(StoreLookupInfo info)
        {
            var response = await SendPostAsync<CompanyStore[]>("Store/GetStoresByZip", JsonConvert.SerializeObject(info));
            if (response.success) ParseMetaData(response.data);
            return response;
        }

        public async Task<ApiResponse<CompanyStorePickupInfo>> GetStorePickupTimes(StorePickupInfo info)
        {
            return await SendPostAsync<CompanyStorePickupInfo>("Store/GetStorePickupTimes", JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// Unlike MedsyncBaseApi.GetForwardGeocode, this takes no BrandInfo and passes no device
        /// ID.
        /// </summary>
        public async Task<ApiResponse<GPS>> GetForwardGeocode(AddressInfo info)
        {
            return await SendPostAsync<GPS>("Store/GetForwardGeocode", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<String>> GetReverseGeocode(GPSInfo info)
        {
            return await SendPostAsync<String>("Store/GetReverseGeocode", JsonConvert.SerializeObject(info));
        }
    }
}

/*
 * Holds app-wide feature switches in static properties. Initialize fetches a feature bitmask from
 * the web API, falling back to a mockup driver when no IWebApi is registered. On a successful
 * response it sets each switch from its bit; callers read the switches afterwards and can check
 * IsInitialized. IsPRILALIO is computed from the app configuration on each read rather than
 * stored.
 */
using TorvaNia.RxWebApi;
using System;
using System.Threading.Tasks;

namespace TorvaNia.Base.Services
{
    public class Features
    {
        public static bool IsPRILALIO
        {
            get
            {
                return !TorvaNia.Configs.AppConfigs.IsSynoLin;
            }
        }
        public static bool IsEnableInternalTransfers { get; set; }
        public static bool IsEnableUrbanAirship { get; set; }
        public static bool IsEnableRxTransfer { get; set; }
        public static bool IsEnableRxAccount { get; set; }
        public static bool IsEnableAutoRefill { get; set; }
        public static bool IsEnableRefillPickupTime { get; set; }
        public static bool IsEnableGrocery { get; set; }
        public static bool IsEnableOffers { get; set; }
        public static bool IsEnableHomeDelivery { get; set; }
        
        public static bool IsInitialized { get; set; }

        public static async Task Initialize()
        {
            IWebApi webApiDriver = Xamarin.Forms.DependencyService.Get<IWebApi>() ?? new TorvaNia.RxWebApi.Mockup.WebApiMockup();

            var response = await webApiDriver.Company.GetFeatures();

            // Set before the error check, so a failed response still marks initialization done
            // while the switches keep their earlier values, false by default.
            IsInitialized = true;

            if (response.error == false)
            {
                // ToInt yields 0 for data it can't read, which turns every masked switch off.
                var _eFeatures = (FeatureMask)(TorvaNia.Base.Services.SafeConvert.ToInt(response.data));

                IsEnableRxTransfer = _eFeatures.HasFlag(FeatureMask.RxTransfer);
                IsEnableRxAccount = _eFeatures.HasFlag(FeatureMask.RxAccount);
                IsEnableAutoRefill = _eFeatures.HasFlag(FeatureMask.AutoRefill);
                IsEnableRefillPickupTime = _eFeatures.HasFlag(FeatureMask.RefillPickupTime);
                IsEnableGrocery = _eFeatures.HasFlag(FeatureMask.Grocery);
                IsEnableOffers = _eFeatures.HasFlag(FeatureMask.Offers);
                IsEnableHomeDelivery = _eFeatures.HasFlag(FeatureMask.HomeDelivery);

                // This switch comes from app configuration, not from the mask, yet it is only
                // copied on a successful response.
                IsEnableInternalTransfers = TorvaNia.Configs.AppConfigs.EnableInternalTransfers;
            }
        }

        public static bool IsOnePatientPerAccount;
    }



}

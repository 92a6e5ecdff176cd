using System;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.i18n;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using static TorvaNia.Base.Services.Diagnostics;

namespace TorvaNia.Configs
{
    /// <summary>
    /// The build's settings for the TorvaNia patient app. Initialize loads the brand from the
    /// server; the other values are fixed here, except those the brand's metadata overrides
    /// (HomeController.ImportSettings).
    /// </summary>
    public static class AppConfigs
    {
        /// <summary>
        /// The API URLs that WebApi picks from by ProductionLevel. The platform head copies them,
        /// and the level, into WebApi before it creates one.
        /// </summary>
        public static string ProductionUrl = "https://api.torvania.example/api/";
        public static string StagingUrl = "https://staging-api.torvania.example/api/";
        public static string DebugUrl = "https://dev-api.torvania.example/api/";
        public static ApiProductionLevel ProductionLevel = ApiProductionLevel.Production;
        public static bool EnablePublicKeyPinning = true;

        public static BrandInfo BrandInfo = new BrandInfo
        {
            vcBrandCode = "TORVANIA",
            vcLocale = "en-US",
            vcPageType = "Mobile",
            vcDeviceOS = Device.Android,
            vcAppVersion = "1.0.0"
        };

        public static bool IsSynoLin = false;
        public static bool IsBiometricsEnabled = true;
        public static bool RequireNewPatientValidation = true;
        public static bool IsPrescriptionsFilledRefillable = false;
        public static bool IsSpecialPatientProfile = false;
        public static TimeSpan PatientProfileLimit = TimeSpan.FromMinutes(15);

        public static bool EnableInternalTransfers = true;
        public static bool BarcodeScannerEnabled = true;
        public static bool IsUsingScandit = false;
        /// <summary>
        /// What IScannerRx.Initialize gives the Scandit scanner: the licence key, the symbologies
        /// (Scandit codes) and their symbol counts. This build holds no Scandit licence, so the key
        /// is empty and the Android scanner refuses to start.
        /// </summary>
        public static string ScanditAppKey = string.Empty;
        public static int[] ScanditSymbologies = new int[0];
        public static short[] ScanditSymbolCounts = new short[0];

        public static bool IsRateAppEnabled = true;
        public static int EventsUntilPromptMin = 3;
        public static int EventsUntilPromptMax = 6;

        /// <summary>
        /// A build for a partner brand sends its own grocery app instead of the brand's
        /// openAppURLs; this build is not one.
        /// </summary>
        public static bool IsUnitedBrands = false;
        public static string AndroidAppKey = string.Empty;
        public static string AndroidStoreURL = string.Empty;
        public static string IOSAppKey = string.Empty;
        public static string IOSStoreURL = string.Empty;

        /// <summary>
        /// Loads the brand (Company/GetBrand) into HomeController. A brand whose minimum Android
        /// version is above this app's asks for an upgrade; a failure is kept as the start-up
        /// error for the home page. Never throws, since NavController awaits it in an async void.
        /// </summary>
        public static async Task Initialize()
        {
            try
            {
                if (Application.Current.Properties.TryGetValue("uidDeviceID", out object deviceId))
                {
                    BrandInfo.uidDeviceID = Guid.Parse(deviceId.ToString());
                }
                else
                {
                    BrandInfo.uidDeviceID = Guid.NewGuid();
                    Application.Current.Properties["uidDeviceID"] = BrandInfo.uidDeviceID.ToString();
                }

                IWebApi webApi = DependencyService.Get<IWebApi>() ?? new TorvaNia.RxWebApi.Mockup.WebApiMockup();
                var response = await webApi.Company.GetBrand(BrandInfo);
                if (response.error || response.data == null)
                {
                    throw new UserException(AppResources.Get("Label_ErrorTitle"), response.errorMessage ?? AppResources.Get("Label_InternalError"));
                }

                HomeController.ImportSettings(response.data);

                if (Version.TryParse(response.data.vcMinVersionAndroid, out Version minVersion) && minVersion > Version.Parse(BrandInfo.vcAppVersion))
                {
                    HomeController.SetForceUpgrade(string.Format(AppResources.Get("ForceUpgrade_Message"), response.data.nvcName, minVersion));
                }
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                HomeController.SetStartupError(e);
                // The home page and menus read the brand: without one they show the built-in processes.
                HomeController.CompanyInfo = HomeController.CompanyInfo ?? new CompanyInfo();
            }
        }
    }
}

/*
 * Turns the server-supplied company settings into app-wide static state, then builds the home page
 * and side menu from that state. ImportSettings walks the CompanyInfo metadata list and matches
 * each entry's key without regard to case. Depending on the key, it stores a value on the
 * CompanyInfo, sets a flag on Features or AppConfigs, or deserializes a JSON string and passes it
 * to ProcessControllerFactory or StoreLocatorController. GetHomePage and GetSideMenu read the
 * style fields afterwards, so ImportSettings must run before them for server styles to apply;
 * otherwise the field defaults are used. GetHomePage also checks StartupError and
 * ForceUpgradeMessage, set through their setters, to choose what runs when the page appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using TorvaNia.Base.i18n;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Configs;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.Views.Home;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// As an IAppProcessController it can be a process's controller, whose GetNextPage yields the
    /// page to push for that process.
    /// </summary>
    public class HomeController : IAppProcessController
    {
        #region Properties
        /// <summary>
        /// Set by ImportSettings; the force-upgrade handler in GetHomePage reads its platform
        /// upgrade URLs from here.
        /// </summary>
        public static CompanyInfo CompanyInfo;

        /// <summary>
        /// These initializers apply only until a matching metadata key is seen; an unrecognised
        /// value in the metadata falls back to StyleA, not to these defaults, so a bad side menu
        /// value gives StyleA rather than StyleC.
        /// </summary>
        static public HomePageStyle CurrentHomePageStyle = HomePageStyle.StyleA;
        static public HomePageStyle CurrentSideMenuStyle = HomePageStyle.StyleC;

        /// <summary>
        /// Null means no upgrade is required; any non-null string makes the home page repeat the
        /// upgrade alert for as long as it stays non-null.
        /// </summary>
        static public string ForceUpgradeMessage = null;
        static public Exception StartupError = null;
        /// <summary>
        /// Stays 0 unless a "mobileHomeBannerRatio" entry supplies its numeric value.
        /// </summary>
        public static double BannerRatio;
        #endregion

        #region Functions

        #region Main Lifecycle

        /// <summary>
        /// Ignores the process argument and completes synchronously with a freshly built home page,
        /// so every call creates a new page with its own Appearing handlers.
        /// </summary>
        public async Task<Page> GetNextPage(AppProcess process)
        {
            return GetHomePage();
        }
        #endregion

        #region Settings
        public static void SetForceUpgrade(string message)
        {
            ForceUpgradeMessage = message;
        }

        public static void SetStartupError(Exception e)
        {
            StartupError = e;
        }

        /// <summary>
        /// Always keeps the info reference, but changes nothing else when MetaData is null.
        /// Otherwise it first sets the custom URLs to localized defaults and turns rx notifications
        /// off, so entries in the loop can override them. Each key is tested on its own, so with
        /// duplicate keys the later entry wins for plain values, and each factory call runs again.
        /// </summary>
        public static void ImportSettings(CompanyInfo info)
        {
            CompanyInfo = info;

            if (info.MetaData != null)
            {
                info.customURL01 = AppText.Get("CustomURL01");
                info.customURL02 = AppText.Get("CustomURL02");
                info.customURL03 = AppText.Get("CustomURL03");
                info.bRxNotifications = false;

                foreach (var setting in info.MetaData)
                {
                    // The third argument makes the key match ignore case, and the value is
                    // upper-cased, so "b" selects StyleB while any other value, such as "D",
                    // selects StyleA.
                    if (string.Compare(setting.vcKeyName, "mobileHomeStyle", true) == 0)
                    {
                        switch (setting.vcStringValue.ToUpper())
                        {
                            case "A": CurrentHomePageStyle = HomePageStyle.StyleA; break;
                            case "B": CurrentHomePageStyle = HomePageStyle.StyleB; break;
                            case "C": CurrentHomePageStyle = HomePageStyle.StyleC; break;
							default: CurrentHomePageStyle = HomePageStyle.StyleA; break;
                        }
                    }

                    if (string.Compare(setting.vcKeyName, "sidemenuStyle", true) == 0)
                    {
                        switch (setting.vcStringValue.ToUpper())
                        {
                            case "A": CurrentSideMenuStyle = HomePageStyle.StyleA; break;
                            case "B": CurrentSideMenuStyle = HomePageStyle.StyleB; break;
                            case "C": CurrentSideMenuStyle = HomePageStyle.StyleC; break;
                            default: CurrentSideMenuStyle = HomePageStyle.StyleA; break;
                        }
                    }

                    if (string.Compare(setting.vcKeyName, "mobileHomeBannerRatio", true) == 0)
                    {
                        BannerRatio = setting.fNumericValue;
                    }

                    if (string.Compare(setting.vcKeyName, "onePatientPerAccount", true) == 0)
                    {
                        // Only a value of exactly 1 enables the feature; 0, 2 or any other value
                        // disables it.
                        Features.IsOnePatientPerAccount = setting.bIntValue == 1;
                    }

                    if (string.Compare(setting.vcKeyName, "enableRichPush", true) == 0)
                    {
                        Features.IsEnableUrbanAirship = setting.bIntValue == 1;
                    }

                    // The numeric value is preferred, with the integer value as a fallback; if
                    // both are 0 or less, the limit keeps its previous value. Example:
                    // fNumericValue 0 and bIntValue 600000 give a 10-minute limit.
                    if (string.Compare(setting.vcKeyName, "patientProfileTimeout", true) == 0)
                    {
                        if(setting.fNumericValue > 0)
                        {
                            AppConfigs.PatientProfileLimit = TimeSpan.FromMilliseconds(setting.fNumericValue);
                        }
                        else if(setting.bIntValue > 0)
                        {
                            AppConfigs.PatientProfileLimit = TimeSpan.FromMilliseconds(setting.bIntValue);
                        }
                    }

                    if (string.Compare(setting.vcKeyName, "disableBarcodeScanner", true) == 0)
                    {
                        // The setting is inverted: bIntValue 0 leaves the scanner enabled, and any
                        // other value disables it.
                        AppConfigs.BarcodeScannerEnabled = setting.bIntValue == 0;
                    }
                    
                    if(string.Compare(setting.vcKeyName, "feedbackEmail", true) == 0)
                    {
                        info.feedbackEmail = "mailto:" + setting.vcStringValue + "?subject=%20" + info.nvcName + "%20Pharmacy%20App%20Feedback";
                    }
                    
                    if(string.Compare(setting.vcKeyName, "supportNumber", true) == 0)
                    {
                        // The "tel:" prefix makes the number directly usable as a URI, for example
                        // with NavController.OpenURL.
                        info.supportNumber = "tel:" + setting.vcStringValue;
                    }
                    
                    if(string.Compare(setting.vcKeyName, "supportNumberPrompt", true) == 0)
                    {
                        info.supportNumberPrompt = setting.vcStringValue;
                    }
                    
                    if(string.Compare(setting.vcKeyName, "passwordRequirements", true) == 0)
                    {
                        info.passwordRequirements = setting.vcStringValue;
                    }
                    
                    // Replaces the localized default assigned before the loop.
                    if(string.Compare(setting.vcKeyName,"customURL01", true) == 0)
                    {
                        info.customURL01 = setting.vcStringValue;
                    }
                    
                    if(string.Compare(setting.vcKeyName, "customURL02", true) == 0)
                    {
                        info.customURL02 = setting.vcStringValue;
                    }
                    
                    if(string.Compare(setting.vcKeyName, "customURL03", true) == 0)
                    {
                        info.customURL03 = setting.vcStringValue;
                    }

                    if (string.Compare(setting.vcKeyName, "hipaaUrl", true) == 0)
                    {
                        info.hipaaUrl = setting.vcStringValue;
                    }
                    
                    if(string.Compare(setting.vcKeyName, "specialPatientProfile", true) == 0)
                    {
                        AppConfigs.IsSpecialPatientProfile = setting.bIntValue == 1;
                    }

                    if(string.Compare(setting.vcKeyName, "customAppProcesses", true) == 0)
                    {
                        // A malformed JSON value throws out of ImportSettings, which leaves any
                        // later metadata entries unprocessed.
                        var processes = JsonConvert.DeserializeObject<AppProcess[]>(setting.vcStringValue);
                        ProcessControllerFactory.AddCustomProcesses(processes);
                    }

                    if(string.Compare(setting.vcKeyName, "homePageGroups", true) == 0)
                    {
                        var groups = JsonConvert.DeserializeObject<string[]>(setting.vcStringValue);
                        ProcessControllerFactory.SetHomePageGroups(groups);
                    }

                    if(string.Compare(setting.vcKeyName, "sideMenuGroups", true) == 0)
                    {
                        var groups = JsonConvert.DeserializeObject<string[]>(setting.vcStringValue);
                        ProcessControllerFactory.SetSideMenuGroups(groups);
                    }
                    
                    if(string.Compare(setting.vcKeyName, "overrideURLs", true) == 0)
                    {
                        var urls = JsonConvert.DeserializeObject<OverrideURL[]>(setting.vcStringValue);
                        ProcessControllerFactory.SetOverrideURLs(urls);
                    }
                    
                    if(string.Compare(setting.vcKeyName, "openAppURLs", true) == 0)
                    {
                        OpenAppURL[] urls = null;
                        // When this brand flag is set, the JSON value is ignored and one "Grocery"
                        // entry is built from the AppConfigs app keys and store URLs; otherwise
                        // the list comes from the setting. In both cases the result goes to
                        // SetOpenAppURLs.
                        if (AppConfigs.IsUnitedBrands)
                        {
                            urls = new OpenAppURL[]
                            {
                                new OpenAppURL
                                {
                                    ProcessKey="Grocery",
                                    AndroidAppKey = AppConfigs.AndroidAppKey,
                                    AndroidStoreURL= AppConfigs.AndroidStoreURL,
                                    IOSAppKey = AppConfigs.IOSAppKey,
                                    IOSStoreURL = AppConfigs.IOSStoreURL
                                }
                            };
                        }else
                        {
                            urls = JsonConvert.DeserializeObject<OpenAppURL[]>(setting.vcStringValue);
                        }
                        ProcessControllerFactory.SetOpenAppURLs(urls);
                    }

                    if(string.Compare(setting.vcKeyName, "storeLocatorFilters", true) == 0)
                    {
                        var filters = JsonConvert.DeserializeObject<StoreLocatorFilter[]>(setting.vcStringValue);
                        StoreLocatorController.SetFilters(filters);
                    }

                    if (string.Compare(setting.vcKeyName, "rxNotifications", true) == 0)
                    {
                        // Overrides the false value set before the loop.
                        info.bRxNotifications = setting.bIntValue == 1;
                    }

                    if (string.Compare(setting.vcKeyName, "customMenuAOrder", true) == 0)
                    {
                        var list = JsonConvert.DeserializeObject<string[]>(setting.vcStringValue);
                        ProcessControllerFactory.SetMenuAOrder(list);
                    }

                    if (string.Compare(setting.vcKeyName, "customProcessOverride", true) == 0)
                    {
                        var processes = JsonConvert.DeserializeObject<AppProcess[]>(setting.vcStringValue);
                        ProcessControllerFactory.OverrideProcess(processes);
                    }
                }
            }
        }
        #endregion

        #region HomePage and SideMenu
        /// <summary>
        /// Builds the page for the current style and attaches Appearing handlers. In Xamarin.Forms
        /// these fire every time the page becomes visible again, so the alerts or the rating check
        /// can run more than once.
        /// </summary>
        public static Page GetHomePage()
        {
            ContentPage page = null;
            switch (CurrentHomePageStyle)
            {
                case HomePageStyle.StyleA: page = new HomePageA(); break;
                case HomePageStyle.StyleB: page = new HomePageB(); break;
                case HomePageStyle.StyleC: page = new HomePageC(); break;
                default: page = new HomePageA(); break;
            }

            // A startup error or a forced upgrade replaces the rating prompt; both handlers are
            // attached when both are set, and the rating check is attached only when neither is
            // set.
            if (HomeController.StartupError != null || HomeController.ForceUpgradeMessage != null)
            {
                if (HomeController.StartupError != null)
                {
                    page.Appearing += async (object sender, EventArgs e) =>
                    {
                        // The cast relies on the page class implementing IHomePage; otherwise it
                        // throws inside the handler.
                        var homePage = (IHomePage)page;
                        // Converts the stored exception into a user-facing title and message
                        // before showing it.
                        UserException.TranslateException(HomeController.StartupError, out string title, out string message);
                        await homePage.ShowAlert(title, message);
                    };
                }
                if (HomeController.ForceUpgradeMessage != null)
                {
                    page.Appearing += async (object sender, EventArgs e) =>
                    {
                        var homePage = (IHomePage)page;
                        //This is a while because there is no way to cancel the dialog, and we have to bring them back until they give in
                        while (HomeController.ForceUpgradeMessage != null)
                        {
                            await homePage.ShowAlert("Upgrade Required!", HomeController.ForceUpgradeMessage);
                            // After each dismissal the upgrade URL for the platform is opened,
                            // then the loop shows the alert again. On other platforms the alert
                            // alone repeats.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                NavController.OpenURL(HomeController.CompanyInfo.vcUpgradeURLiOS);
                            }
                            else if (Device.RuntimePlatform == Device.Android)
                            {
                                NavController.OpenURL(HomeController.CompanyInfo.vcUpgradeURLAndroid);
                            }
                        }
                    };
                }
            }
            else
            {
                page.Appearing += async (object sender, EventArgs e) =>
                {
                    var homePage = (IHomePage)page;
                    // RateApp decides whether to prompt and handles the user's answer; if rating
                    // turns out to be unsupported, an apology alert is shown instead.
                    if (RateApp.NeedToShowRatingPrompt())
                    {
                        var result = await homePage.ShowAppRateDialog();
                        RateApp.HandleDialogAnswer(result, out bool isRatingSupported);
                        if (!isRatingSupported)
                        {
                            await homePage.ShowAlert("Cannot Leave Feedback", "We are sorry, but leaving feedback is unavailable at this time.");
                        }
                    }
                };
            }

            return page;
        }

        /// <summary>
        /// Returns the list that ProcessControllerFactory builds, which depends on the home page
        /// groups set by ImportSettings.
        /// </summary>
        public static List<AppProcess> GetHomeMenuItems()
        {
            return ProcessControllerFactory.GetHomePageProcesses();
        }

        /// <summary>
        /// return the side menu for the current side menu style
        /// </summary>
        /// <returns></returns>
        public static IMenu GetSideMenu()
        {
            // Each call returns a new menu instance for the style chosen by ImportSettings, or
            // StyleC if no setting was seen.
            switch (CurrentSideMenuStyle)
            {
                case HomePageStyle.StyleA: return new MenuA();
                case HomePageStyle.StyleB: return new MenuB();
                case HomePageStyle.StyleC: return new MenuC();
                default: return new MenuA();
            }
        }

        /// <summary>
        /// Returns the factory's side menu list, which depends on the side menu groups set by
        /// ImportSettings.
        /// </summary>
        public static List<AppProcess> GetSideMenuItems()
        {
            return ProcessControllerFactory.GetSideMenuProcesses();
        }


        #endregion
        #endregion
    }
}

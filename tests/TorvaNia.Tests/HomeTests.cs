/*
 * Checks how the app starts up against the shared phone fixture. Each test pushes a settings or
 * feature change into the app through app.Run, then lets the phone's loop settle with app.Do. It
 * then reads the static state left in HomeController, AppConfigs, Features and
 * ProcessControllerFactory. That state is static and is seen by every class in the Phone
 * collection, so Dispose rebuilds it from the fixture's server after each test. Brands are built
 * in code from typed metadata entries, so each test names exactly the keys the import sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views.Home;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// What start-up rests on: the brand's metadata (HomeController.ImportSettings), the feature
    /// mask (Features) and the process table (ProcessControllerFactory). Each test puts the
    /// brand back from the server when it is done.
    /// </summary>
    [Collection("Phone")]
    public class HomeTests : IDisposable
    {
        /// <summary>
        /// The Phone collection fixture has one instance shared by every test class in the
        /// collection, so static app state changed here is seen by the tests that run after.
        /// </summary>
        readonly PhoneFixture app;

        public HomeTests(PhoneFixture app)
        {
            this.app = app;
        }

        public void Dispose()
        {
            // The process table is rebuilt before the configs and features are re-read, so their
            // initialisation works on a fresh table. The returned tasks are discarded, and the
            // app.Do("screen") that follows runs the phone's loop so they can finish.
            app.Run(() =>
            {
                ProcessControllerFactory.Init();
                _ = AppConfigs.Initialize();
                _ = Features.Initialize();
            });
            app.Do("screen");
        }

        /// <summary>
        /// Each helper fills only one value field of a metadata entry (string, float or int), so a
        /// test states both the key and the kind of value the brand sends for it.
        /// </summary>
        static CompanyMetadata Text(string key, string value) => new CompanyMetadata { vcKeyName = key, vcStringValue = value };
        static CompanyMetadata Number(string key, float value) => new CompanyMetadata { vcKeyName = key, fNumericValue = value };
        static CompanyMetadata Flag(string key, int value) => new CompanyMetadata { vcKeyName = key, bIntValue = value };

        /// <summary>
        /// Every brand built here has the same name, which the feedback-mail subject asserted in
        /// TheBrandsNumbersAndSwitchesReachTheApp is expected to contain.
        /// </summary>
        static CompanyInfo Brand(params CompanyMetadata[] metadata) => new CompanyInfo { nvcName = "Acme", MetaData = metadata.ToList() };

        [Theory]
        [InlineData("b", "C", HomePageStyle.StyleB, HomePageStyle.StyleC)]
        [InlineData("Z", "a", HomePageStyle.StyleA, HomePageStyle.StyleA)]
        public void TheBrandNamesTheHomeAndMenuStyles(string home, string menu, HomePageStyle homeStyle, HomePageStyle menuStyle)
        {
            // The keys are written in mixed case and the values come as "b" and "C", so both must
            // be matched without regard to case. An unknown letter such as "Z" is expected to fall
            // back to StyleA.
            app.Run(() => HomeController.ImportSettings(Brand(Text("MOBILEHOMESTYLE", home), Text("sidemenuStyle", menu))));

            Assert.Equal(homeStyle, HomeController.CurrentHomePageStyle);
            Assert.Equal(menuStyle, HomeController.CurrentSideMenuStyle);
            // The home page's type name is derived from the enum name; for example, StyleB becomes
            // "HomePageB" once "Style" is replaced by "HomePage".
            Assert.Equal(homeStyle.ToString().Replace("Style", "HomePage"), app.Run(() => HomeController.GetHomePage().GetType().Name));
        }

        [Fact]
        public void TheBrandsNumbersAndSwitchesReachTheApp()
        {
            // patientProfileTimeout is given in milliseconds: 60000 must come back as a one-minute
            // limit. A flag of 1 on disableBarcodeScanner must turn the scanner off.
            var info = Brand(Number("mobileHomeBannerRatio", 0.5f), Flag("patientProfileTimeout", 60000), Flag("disableBarcodeScanner", 1),
                Text("feedbackEmail", "help@acme.example"), Text("supportNumber", "8005550100"), Flag("onePatientPerAccount", 1));
            app.Run(() => HomeController.ImportSettings(info));

            // The float comes back within three decimal places, which allows for float-to-double
            // rounding.
            Assert.Equal(0.5, HomeController.BannerRatio, 3);
            Assert.Equal(TimeSpan.FromMinutes(1), AppConfigs.PatientProfileLimit);
            Assert.False(AppConfigs.BarcodeScannerEnabled);
            Assert.True(Features.IsOnePatientPerAccount);
            // The import is expected to rewrite the CompanyInfo in place. The bare address becomes
            // a mailto link with a URL-encoded subject, the number becomes a tel link, and
            // customURL01 is filled even though the brand sends no such key.
            Assert.Equal("mailto:help@acme.example?subject=%20Acme%20Pharmacy%20App%20Feedback", info.feedbackEmail);
            Assert.Equal("tel:8005550100", info.supportNumber);
            Assert.Equal("https://www.torvania.example/offers/ten-for-10", info.customURL01);
        }

        [Fact]
        public void TheBrandsJsonEntriesReshapeTheHomePageAndMenu()
        {
            app.Run(() =>
            {
                ProcessControllerFactory.Init();
                // The JSON entries add a process (customAppProcesses) and regroup and relabel an
                // existing one (customProcessOverride). They also order the home and side-menu
                // groups, replace a process URL, attach open-app data to a process, set a menu
                // order and supply the store-locator filters.
                HomeController.ImportSettings(Brand(
                    Flag("enableRichPush", 0),
                    Text("customAppProcesses", "[{\"Title\":\"Coupons\",\"HomeGroup\":\"Shop\",\"DrawerGroup\":\"Shop\",\"ActionType\":2,\"URL\":\"https://acme.example/coupons\"}]"),
                    Text("customProcessOverride", "[{\"Title\":\"Refill\",\"HomeGroup\":\"Store\",\"DrawerGroup\":\"Pharmacy\",\"ActionType\":1,\"Controller\":\"RefillController\",\"CustomLabel\":\"Refill now\"}]"),
                    Text("homePageGroups", "[\"Store\",\"Shop\"]"),
                    Text("sideMenuGroups", "[\"Account\",\"Main\"]"),
                    Text("overrideURLs", "[{\"ProcessKey\":\"Coupons\",\"URL\":\"https://acme.example/deals\"}]"),
                    Text("openAppURLs", "[{\"ProcessKey\":\"Grocery\",\"AndroidAppKey\":\"com.acme.grocery\"}]"),
                    Text("customMenuAOrder", "[\"StoreLocator\",\"Refill\"]"),
                    Text("storeLocatorFilters", "[{\"Name\":\"pharmacy\",\"FriendlyName\":\"Pharmacy\"}]")));
            });

            var home = HomeController.GetHomeMenuItems();
            // Every Store-group item comes before the Shop-group Coupons, which follows the order
            // given in homePageGroups. The Refill process is listed under Store because the
            // override moved it there.
            Assert.Equal(new[] { "Refill", "StoreLocator", "Grocery", "Coupons" }, home.Select(p => p.Title));
            Assert.Equal("Refill now", home[0].CustomLabel);
            Assert.Equal("https://acme.example/deals", home.Last().URL);
            // The Grocery entry carries the OpenAppURL from openAppURLs as its Data, not a URL.
            Assert.Equal("com.acme.grocery", ((OpenAppURL)home[2].Data).AndroidAppKey);
            // Side-menu items follow sideMenuGroups, with the Account group before Main.
            Assert.Equal(new[] { "Settings", "ChangePassword", "ResetPassword", "Logout", "Home" }, HomeController.GetSideMenuItems().Select(p => p.Title));
            Assert.Equal(new List<string> { "StoreLocator", "Refill" }, ProcessControllerFactory.CustomMenuAOrder);
            Assert.Equal("pharmacy", StoreLocatorController.GetFilters().Single().Name);
        }

        [Fact]
        public void HomePageCFramesEachGroupEvenANamelessFirstOne()
        {
            // Two groups, the first of them named by an empty string, must give two frames: an
            // empty group name still gets a frame of its own.
            var frames = app.Run(() =>
            {
                ProcessControllerFactory.Init();
                HomeController.ImportSettings(Brand(
                    Text("customAppProcesses", "[{\"Title\":\"Coupons\",\"HomeGroup\":\"\",\"ActionType\":2,\"CustomLabel\":\"Coupons\"}]"),
                    Text("homePageGroups", "[\"\",\"Store\"]")));
                return new HomePageC().GenerateMenu().Children.Count;
            });

            Assert.Equal(2, frames);
        }

        [Fact]
        public void TheFeatureMaskTurnsProcessesOnAndOff()
        {
            // The fixture's server hands out features as an int mask. The seeded value is kept and
            // put back in finally, so later tests see the original features.
            int seeded = app.Server.Features;
            try
            {
                // Only Grocery and Offers are set, so RxTransfer must read off and OrderContacts
                // must be absent from the menu.
                app.Server.Features = (int)(FeatureMask.Grocery | FeatureMask.Offers);
                app.Run(() =>
                {
                    ProcessControllerFactory.Init();
                    // The home groups are fixed here so the menu lists processes from these four
                    // groups whatever brand was loaded before.
                    ProcessControllerFactory.SetHomePageGroups(new[] { "Pharmacy", "Store", "Shop", "Health" });
                    _ = Features.Initialize();
                });
                app.Do("screen");

                var titles = HomeController.GetHomeMenuItems().Select(p => p.Title).ToList();
                Assert.False(Features.IsEnableRxTransfer);
                Assert.True(Features.IsEnableOffers);
                Assert.Contains("WeeklyFlyer", titles);
                Assert.Contains("Grocery", titles);
                Assert.DoesNotContain("OrderContacts", titles);
                // Transfer must appear exactly when internal transfers are enabled, whichever
                // value the mask gives that flag.
                Assert.Equal(Features.IsEnableInternalTransfers, titles.Contains("Transfer"));
            }
            finally
            {
                app.Server.Features = seeded;
            }
        }

        [Fact]
        public void AFailedFeatureRequestKeepsTheFeatures()
        {
            // The registered web API is swapped for a new one built while ProductionUrl points at
            // a local port where no server answers, so the feature request fails. The URL is put
            // back right after construction, so the test relies on the address being taken when
            // the instance is built.
            var phoneApi = DependencyService.Get<IWebApi>();
            var saved = WebApi.ProductionUrl;
            WebApi.ProductionUrl = "http://127.0.0.1:9/api/";
            DependencyService.RegisterSingleton<IWebApi>(new WebApi());
            WebApi.ProductionUrl = saved;
            try
            {
                // The flag is set beforehand so the test can show that a failed request leaves it
                // as it was, while IsInitialized is still set.
                Features.IsEnableOffers = true;
                app.Run(() => { _ = Features.Initialize(); });
                app.Do("screen");

                Assert.True(Features.IsInitialized);
                Assert.True(Features.IsEnableOffers);
            }
            finally
            {
                // The original web API is registered again, so later tests talk to the fixture's
                // server.
                DependencyService.RegisterSingleton(phoneApi);
            }
        }

        [Fact]
        public void ProcessesGoToTheControllerNamedForThem()
        {
            app.Run(() => ProcessControllerFactory.Init());

            // A process names its controller by a string, and the factory resolves that name to an
            // instance. An unknown name or null gives null instead of throwing.
            Assert.IsType<RefillController>(ProcessControllerFactory.GetProcessController(ProcessControllerFactory.GetProcess("Refill").Controller));
            Assert.Equal(ProcessActionType.GoHome, ProcessControllerFactory.GetProcess("Home").ActionType);
            Assert.Null(ProcessControllerFactory.GetProcessController("NoSuchController"));
            Assert.Null(ProcessControllerFactory.GetProcessController(null));
        }
    }
}

/*
 * Checks the screen shown after going home: the style-A home page with its tiles and a banner
 * image taken from the phone's Personal folder. It also checks the company name loaded into
 * HomeController and that HomePageA sits second on the navigation stack.
 */
using System;
using System.IO;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Views.Home;
using Xunit;

namespace TorvaNia.Tests
{
    [Collection("Phone")]
    public class StartupTests
    {
        readonly PhoneFixture app;

        public StartupTests(PhoneFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void StartShowsTheBrandsHomePageWithItsTilesAndBanner()
        {
            app.Run(() => NavController.GoHome());
            string screen = app.Do("screen");

            Assert.StartsWith("== HomePageA", screen);
            Assert.Contains("Quick Refill", screen);
            Assert.Contains("Store Locator", screen);
            // The banner shows the image that Company/GetImage saved in the phone's Personal folder.
            Assert.Contains("image " + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "101.png"), screen);
            Assert.Equal("TorvaNia Pharmacy", HomeController.CompanyInfo.nvcName);
            Assert.IsType<HomePageA>(app.Run(() => NavController.Navigation.NavigationStack[1]));
        }
    }
}

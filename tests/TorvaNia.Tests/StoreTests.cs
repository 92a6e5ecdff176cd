/*
 * Walks the store finder through the shared PhoneFixture. It covers search by ZIP or position, the
 * list and map views, filters, the details page and choosing a store, from the side menu and from
 * inside a refill. Reset clears the stored store keys and the last known position and goes home;
 * each test starts with it and calls it again at the end. Screens are read as text: Line finds the
 * row to tap, Rows counts listed stores and Pins counts map pins.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// J15: find a store (search by ZIP or location, list and map with filters, details, choose).
    /// </summary>
    [Collection("Phone")]
    public class StoreTests
    {
        readonly PhoneFixture app;

        public StoreTests(PhoneFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Home, no saved store, no known position.
        /// </summary>
        string Reset()
        {
            app.Run(() =>
            {
                // selectStore holds the saved favourite, which the refill test writes directly, so
                // removing both keys leaves no store chosen.
                Application.Current.Properties.Remove("selectStore");
                Application.Current.Properties.Remove("currentSelectedStore");
                // With no last known position, a search by position has nothing to use.
                CrossGeolocator.LastKnownPosition = null;
                NavController.GoHome();
            });
            return app.Do("screen");
        }

        /// <summary>
        /// The number of the first screen line holding the text.
        /// </summary>
        static int Line(string screen, string text)
        {
            // Matches numbered lines only, in screen order, and takes the first whose text after
            // ". " contains the search text. First throws when no line matches.
            var line = Regex.Matches(screen, @"^\s*(\d+)\. (.*)$", RegexOptions.Multiline).First(m => m.Groups[2].Value.Contains(text));
            return int.Parse(line.Groups[1].Value);
        }

        string Tap(string screen, string text) => app.Do("tap " + Line(screen, text));

        string SearchZip(string search, string zip)
        {
            // The entry row and the Continue row are both looked up on the search screen as it was
            // before typing.
            app.Do($"type {Line(search, "entry :")} {zip}");
            return Tap(search, "[Continue]");
        }

        /// <summary>
        /// A listed store is a tappable line ending in IL and a ZIP starting with 60, and no other
        /// line is counted.
        /// </summary>
        static int Rows(string screen) => Regex.Matches(screen, @"\(tap\) .*, IL 60\d{3}$", RegexOptions.Multiline).Count;

        static int Pins(string screen) => Regex.Matches(screen, @"pin: TorvaNia").Count;

        [Fact]
        public void FindAStoreByZipOnTheMapSeeItsDetailsAndChooseItAsFavourite()
        {
            string screen = Tap(Reset(), "Store Locator");
            Assert.StartsWith("== StoreSearch: Store Locator", screen);
            screen = SearchZip(screen, "60601");
            Assert.StartsWith("== StoreList", screen);
            Assert.Equal(5, Rows(screen));

            screen = Tap(screen, "View as map");
            Assert.Equal(5, Pins(screen));
            screen = Tap(screen, "pin: TorvaNia Pharmacy Lincoln Park");
            Assert.StartsWith("== StoreDetails", screen);
            Assert.Contains("2400 N Clark St", screen);
            Assert.Contains("Pharmacy - (312) 555-0202", screen);
            Assert.Contains("Sunday", screen);

            Assert.Contains("[open] tel:3125550202", Tap(screen, "[Call]"));
            Assert.Contains("[open] geo:0,0?q=2400+N+Clark+St%2C+Chicago%2C+IL+60614", Tap(screen, "[Directions]"));
            Assert.Contains("Save this store as your pharmacy?", Tap(screen, "[Choose This Store]"));
            Assert.StartsWith("== HomePageA", app.Do("answer Yes"));
            Assert.Equal(102, app.Run(() => StoreLocatorController.TryGetCurrentStore()).iStoreID);
            Reset();
        }

        /// <summary>
        /// A store shows when it has every checked feature; the map shows the same stores.
        /// </summary>
        [Fact]
        public void CheckedFiltersKeepOnlyStoresWithEveryCheckedFeature()
        {
            string screen = SearchZip(Tap(Reset(), "Store Locator"), "60601");
            screen = Tap(screen, "[Show Filters]");
            // The checkbox is the line after its label, so the label's number plus one is tapped.
            screen = app.Do("tap " + (Line(screen, "Pharmacy") + 1));
            // Pharmacy removes the one store without it (1100 Lake St), taking 5 rows to 4.
            // Drive-thru pharmacy then removes 120 N State St, taking 4 to 3.
            Assert.Equal(4, Rows(screen));
            Assert.DoesNotContain("1100 Lake St", screen);

            screen = app.Do("tap " + (Line(screen, "Drive-thru pharmacy") + 1));
            Assert.Equal(3, Rows(screen));
            Assert.DoesNotContain("120 N State St", screen);

            screen = Tap(screen, "View as map");
            Assert.Equal(3, Pins(screen));
            Assert.DoesNotContain("pin: TorvaNia Pharmacy Loop", screen);
            Reset();
        }

        /// <summary>
        /// In a refill the list keeps only pharmacies; the chosen store comes back to the refill and
        /// is what the flows read next: as favourite for good, for this time only until home.
        /// </summary>
        [Theory]
        [InlineData("Yes", 102)]
        [InlineData("No", 101)]
        public void StoreChosenInARefillIsReadBackByTheFlows(string answer, int storeAfterHome)
        {
            Reset();
            // Store 101 is saved as the favourite before the refill starts, so the answer decides
            // whether 102 replaces it.
            app.Run(() => Application.Current.Properties["selectStore"] = "{\"iStoreID\":101,\"nvcStoreName\":\"TorvaNia Pharmacy Loop\"}");
            string screen = Tap(app.Do("screen"), "Quick Refill");
            screen = Tap(screen, "(tap) Your Store");
            Assert.StartsWith("== StoreSearch: Refill Rx", screen);
            screen = SearchZip(screen, "60614");
            Assert.DoesNotContain("1100 Lake St", screen);

            // Tapping the address opens the details page, and choosing there asks whether to save
            // the store. Both answers return to the refill with 102 selected.
            screen = Tap(Tap(screen, "2400 N Clark St"), "[Choose This Store]");
            screen = app.Do("answer " + answer);
            Assert.StartsWith("== RefillContactInfo", screen);
            Assert.Contains("Your Store | TorvaNia Pharmacy Lincoln Park", screen);
            var transfer = app.Run(() => TransferModel.GetDefault());
            Assert.Equal(102, transfer.SelectedStore.iStoreID);
            Assert.True(transfer.IsFinishedSelectStore);

            app.Run(() => NavController.GoHome());
            app.Do("screen");
            // Yes saves 102 as the favourite. No keeps 102 only for this refill, so after going
            // home the saved 101 is read again.
            Assert.Equal(storeAfterHome, app.Run(() => StoreLocatorController.TryGetCurrentStore()).iStoreID);
            Reset();
        }

        /// <summary>
        /// By ZIP and by the phone's position: stores nearest first, features read from metadata.
        /// </summary>
        [Theory]
        [InlineData("60201", 0, 0, 103)]
        [InlineData(null, 41.77, -88.15, 105)]
        public void SearchListsStoresNearestFirstWithTheirFeatures(string zip, double lat, double lng, int nearest)
        {
            Reset();
            Task<CompanyStore[]> search = app.Run(() =>
            {
                // A position is set in both cases. In the ZIP case it is (0, 0), and the search
                // must still put 103 first.
                CrossGeolocator.LastKnownPosition = new Position(lat, lng);
                return zip != null ? StoreLocatorController.GetStoresByZip(zip) : StoreLocatorController.GetStoresByCurrentLocation();
            });
            // A screen command is sent before the task's Result is read.
            app.Do("screen");
            var stores = search.Result;

            Assert.Equal(nearest, stores[0].iStoreID);
            // Sorting by fDistance must leave the order unchanged, so the stores come back nearest
            // first.
            Assert.Equal(stores.OrderBy(s => s.fDistance).Select(s => s.iStoreID), stores.Select(s => s.iStoreID));
            Assert.All(stores, s => Assert.False(string.IsNullOrEmpty(s.vcFilters)));
            Reset();
        }

        [Theory]
        [InlineData("", "Please enter a valid 5-digit ZIP code.")]
        [InlineData("123", "Please enter a valid 5-digit ZIP code.")]
        [InlineData("10001", "No Stores!")]
        [InlineData(null, "Location")]
        public void SearchThatFindsNothingSaysWhyAndStays(string zip, string message)
        {
            string screen = Tap(Reset(), "Store Locator");
            // An empty string taps Continue without typing, and null uses the position that Reset
            // cleared. Anything else is typed as a ZIP.
            screen = zip == "" ? Tap(screen, "[Continue]") : zip != null ? SearchZip(screen, zip) : Tap(screen, "(tap) Use My Current Location");

            Assert.StartsWith("== StoreSearch", screen);
            // The message is searched for only from the alert onward, so the same words elsewhere
            // on the search screen cannot satisfy the check.
            Assert.Contains(message, screen.Substring(screen.IndexOf("-- AlertView --")));
            app.Do("answer OK");
            Reset();
        }
    }
}

/*
 * Drives the refill flow: the quick-refill pages from contact through Rx numbers, pickup time,
 * autofill and review to the result and the medication-sync offer. It also covers label scanning,
 * Rx-number parsing and duplicates, the pickup-time choice, and the controller's submit path. The
 * screen helpers here read the screen again before each tap or type and pick a match by its
 * position among matching lines. Async controller calls go through Start, which runs the phone's
 * loop until idle before a result or exception is read. KeepingRx puts back any server
 * prescription a test refills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.ViewModels;
using TorvaNia.Base.Views;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using TorvaNia.Server;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    [Collection("Phone")]
    public class RefillTests
    {
        /// <summary>
        /// The shared Phone collection fixture, holding the running app and the test server.
        /// </summary>
        readonly PhoneFixture app;

        public RefillTests(PhoneFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void RefillRunsFromQuickRefillToTheResultAndMedSync() => KeepingRx("1000001", rx =>
        {
            StartAtHome();
            // The rating-prompt counter is set to 3. After a successful submit it is expected to
            // read 2, so each refill counts down one event.
            app.Run(() => Application.Current.Properties["EventsUntilRatingPrompt"] = 3);
            Tap("Quick Refill");
            Type("entry", "Jane");
            // nth 1 picks the second entry line, so the first name goes in the first box and the
            // last name in the second.
            Type("entry", "Doe", 1);
            Tap("[Continue]");
            Type("entry Rx Number", "1000001");
            // One known and one unknown number, so the result must show both a submitted and a
            // not-found message.
            Type("entry Rx Number", "7654321", 1);
            string screen = Tap("[Continue]");
            // The second of the server's pickup times for store 102 is picked by its displayed
            // form. The picker takes it as weekday, month, day, hour:minute and AM/PM.
            DateTime pickup = app.Server.PickupTimes(app.Server.Store(102))[1];
            app.Do($"pick {Num(screen, "picker Pickup Time")} {pickup:ddd MMM d, h:mm tt}");
            Tap("[Continue]");
            Tap("Request Autofill");
            Tap("check off");
            Tap("[Continue]");
            screen = Tap("[Submit]");

            Assert.Contains("1000001 | Refill submitted", screen);
            Assert.Contains("7654321 | Rx number not found", screen);
            Assert.Contains("We could not find Rx 7654321 at our pharmacies", Tap("7654321 |"));
            app.Do("answer OK");
            BatchRecord batch = app.Server.Batches.Values.Last();
            Assert.True(batch.Submitted);
            Assert.Equal("Doe", app.Server.Contacts[batch.ContactId].LastName);
            // Each item is written as number:autorefill:entry method. Only the first number got
            // autofill from the checked box, and both were typed, so both have entry method 1.
            Assert.Equal(new[] { "1000001:1:1", "7654321:0:1" }, batch.Items.Select(i => $"{i.Number}:{i.AutoRefill}:{i.EntryMethod}"));
            Assert.Single(batch.PushTokens);
            // The pickup time chosen on the phone becomes the prescription's promise time on the
            // server.
            Assert.Equal(pickup, rx.Promise);
            Assert.Equal(2, app.Run(() => MiscUtils.GetAppIntProperty("EventsUntilRatingPrompt")));

            Tap("Learn About Medication Sync");
            Assert.Contains("A pharmacist will call you", app.Do("answer Yes, Contact Me"));
            // The medication-sync lead is recorded under the batch id, which ties it to this
            // refill.
            Assert.Contains(batch.Id, app.Server.MedSyncLeads);
            // Screen cuts off the alert text before the final screen header, so only the page the
            // app ended on is checked.
            Assert.StartsWith("== HomePage", Screen(app.Do("answer OK")));
        });

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ScanningALabelPutsItsRxNumberInABox(bool scandit)
        {
            // The label text is a code that the ParseRxNumber theory shows parsing to 1000001. The
            // BMP is deleted in finally.
            string label = WriteBarcode("01021000001");
            try
            {
                StartAtHome();
                // The flag picks which scanner page opens. It is set back to false in finally.
                app.Run(() => AppConfigs.IsUsingScandit = scandit);
                Tap("Quick Refill");
                Type("entry", "Jane");
                Type("entry", "Doe", 1);
                Tap("[Continue]");
                string screen = Tap("Scan Barcode");
                if (scandit)
                {
                    // This build holds no Scandit licence key, so the scanner refuses to start.
                    Assert.Contains("The barcode scanner could not be started.", screen);
                    Assert.DoesNotContain("scanner: Barcode", screen);
                    return;
                }
                Assert.Contains("== ZxingScannerPage", screen);
                Assert.Contains("scanner: Barcode", screen);
                // The "file" command feeds the BMP to the open scanner page, and the parsed number
                // must land in the Rx Number box.
                Assert.Contains("entry Rx Number: 1000001", app.Do("file " + label));
            }
            finally
            {
                app.Run(() => AppConfigs.IsUsingScandit = false);
                File.Delete(label);
            }
        }

        [Theory]
        [InlineData("1000001", "1000001")]
        [InlineData("RX 100-0001", "1000001")]
        [InlineData("01021000001", "1000001")]
        [InlineData("12345", null)]
        [InlineData("99991000001", null)]
        [InlineData("RX10000A1", null)]
        public void ParseRxNumberGivesTheRxNumberOrRefusesTheCode(string code, string rxNumber)
        {
            // Start lets the async parse run to the end. A refused code leaves the task faulted,
            // and the UserException sits inside the AggregateException that Exception holds.
            Task<string> parse = Start(() => RefillController.ParseRxNumber(code));

            if (rxNumber != null)
            {
                Assert.Equal(rxNumber, parse.Result);
                return;
            }
            var error = Assert.IsType<UserException>(parse.Exception.InnerException);
            Assert.Equal("Invalid Rx Number!", error.Title);
            // The expected alignment value is -1.
            Assert.Equal(-1, error.TextAlignment);
        }

        [Fact]
        public void RxNumbersRefusesADuplicateAndDeleteRemovesABox()
        {
            StartAtHome();
            // The Rx Numbers page is opened straight from an empty model, skipping the earlier
            // refill pages.
            app.Run(() => NavController.SwitchPage(new RefillRxNumbers(new RefillModel()), true, 0));
            Type("entry Rx Number", "1000001");
            // "RX 100-0001" parses to the same number as the first box, so it is refused and its
            // box is cleared, leaving one filled box and an empty one.
            string screen = Type("entry Rx Number", "RX 100-0001", 1);
            Assert.Contains("The rx# 1000001 is already in the list.", screen);
            screen = app.Do("answer OK");
            Assert.Equal(new[] { "1000001", "" }, Boxes(screen));

            Type("entry Rx Number", "1000002", 1);
            // The first Delete on the screen removes the first box, which leaves 1000002 and an
            // empty box.
            screen = Tap("[Delete]");
            Assert.Equal(new[] { "1000002", "" }, Boxes(screen));
        }

        [Theory]
        [InlineData(-1, 1, 1)]
        [InlineData(2, 1, 2)]
        [InlineData(-1, 7, 0)]
        [InlineData(-1, 0, 0)]
        public void PickupTimeModelSelectsTheEarlierChoiceElseThePreferredElseTheFirstTime(int earlier, int preferred, int selected)
        {
            // The times fall at 9, 10 and 11 o'clock. Row (2,1,2): the earlier choice, index 2,
            // wins. Row (-1,1,1): with no earlier choice, the preferred time is 9+1 = 10, which is
            // index 1. Rows (-1,7,0) and (-1,0,0) both fall back to the first time, index 0.
            var times = Enumerable.Range(0, 3).Select(h => new DateTime(2030, 5, 6, 9 + h, 0, 0)).ToArray();
            var refill = new RefillModel { PickupTime = earlier < 0 ? default : times[earlier] };
            var model = app.Run(() => new PickupTimeViewModel(refill));

            app.Run(() => model.SetPickupInfo(new CompanyStorePickupInfo { PickupTimes = times, PreferredTime = times[0].AddHours(preferred) }));

            Assert.Equal(selected, model.SelectedTime);
            // The chosen time is also written back into the refill model.
            Assert.Equal(times[selected], refill.PickupTime);
        }

        [Fact]
        public void ValidateThenSubmitRefillEndsAnInternalTransferWithoutSubmittingOrPushTokens() => KeepingRx("1000004", rx =>
        {
            StartAtHome();
            // The refill names store 102 for Rx 1000004. The submit is expected to end on the
            // transfer page, with a batch marked as an internal transfer and holding no push
            // tokens.
            var page = Start(() => RefillController.ValidateThenSubmitRefill(Refill("1000004"))).Result;

            Assert.IsType<TransferSubmitted>(page);
            // The page is shown only so its text can be read from the screen.
            app.Run(() => NavController.SwitchPage(page, true, 0));
            Assert.Contains("Please call the store at (312) 555-0202", app.Do("screen"));
            BatchRecord batch = app.Server.Batches.Values.Last();
            Assert.True(batch.InternalTransfer);
            Assert.Empty(batch.PushTokens);
        });

        [Fact]
        public void ValidateThenSubmitRefillStopsWhenTheServerDoesNotKnowTheStoredContact()
        {
            StartAtHome();
            int batches = app.Server.Batches.Count;
            // A new random contact id is one the server has never seen. The submit must fail with
            // a "Refill" error and add no batch. The id is set back to empty in finally.
            app.Run(() => SessionSettings.ContactId = Guid.NewGuid().ToString());
            try
            {
                var submit = Start(() => RefillController.ValidateThenSubmitRefill(Refill("1000001")));

                var error = Assert.IsType<UserException>(submit.Exception.InnerException);
                Assert.Equal("Refill", error.Title);
                Assert.Equal(batches, app.Server.Batches.Count);
            }
            finally
            {
                app.Run(() => SessionSettings.ContactId = "");
            }
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        public void ResultShowsEachRxsMessageAndOffersMedSyncWhenTheBrandSays(int medsync, bool offered)
        {
            StartAtHome();
            var result = new RefillResultInfo
            {
                RXResults = new List<RxSetInfo>
                {
                    new RxSetInfo { vcRefillNumber = "1000001", iIsRefillable = 1, vcRXRefillMessage = "Refill submitted" },
                    new RxSetInfo { vcRefillNumber = "1000002", iIsRefillable = 0, vcRXRefillMessage = "", vcRXInfoMessage = "Too soon to refill", vcRXInfoDetail = "Refill it on May 1" }
                },
                Settings = new List<RefillSetting> { new RefillSetting { vcKeyName = "MedSync", bIntValue = medsync } }
            };
            // The result page is built from a hand-made result, so the test controls each Rx
            // message and the MedSync setting. A setting of 1 shows the Learn button, and 0 hides
            // it.
            app.Run(() => NavController.SwitchPage(new RefillResult(new RefillModel(), new SubmitRefillInfo(), result), true, 0));
            string screen = app.Do("screen");

            Assert.Contains("1000001 | Refill submitted", screen);
            // When the refill message is empty, the info message is shown on the row, and tapping
            // the row opens the detail.
            Assert.Contains("1000002 | Too soon to refill", screen);
            Assert.Equal(offered, screen.Contains("[Learn About Medication Sync]"));
            Assert.Contains("Refill it on May 1", Tap("1000002 |"));
        }

        /// <summary>
        /// Home, no user, store 102 as the refill's store.
        /// </summary>
        void StartAtHome()
        {
            app.Run(() =>
            {
                AccountController.ClearUser();
                NavController.GoHome();
                // Store 102 is stored as JSON under currentSelectedStore, so refill pages that
                // read the current store find it.
                Application.Current.Properties["currentSelectedStore"] = JsonConvert.SerializeObject(app.Server.Store(102));
            });
            app.Do("screen");
        }

        /// <summary>
        /// Runs a test that refills the Rx, then puts its record back for the other tests.
        /// </summary>
        void KeepingRx(string number, Action<RxRecord> test)
        {
            var rx = app.Server.FindRx(number).Item2;
            // The snapshot copies History with ToList, so entries added during the test don't
            // reach the saved list. The tuple is assigned back in finally, even when the test
            // fails.
            var saved = (rx.RefillsRemaining, rx.Status, rx.Store, rx.Promise, rx.Autofill, rx.History.ToList());
            try
            {
                test(rx);
            }
            finally
            {
                (rx.RefillsRemaining, rx.Status, rx.Store, rx.Promise, rx.Autofill, rx.History) = saved;
            }
        }

        RefillModel Refill(string rxNumber) => new RefillModel
        {
            Contact = new ContactInfo { nvcFirstName = "Jane", nvcLastName = "Doe" },
            SelectedStore = JsonConvert.DeserializeObject<CompanyStore>(JsonConvert.SerializeObject(app.Server.Store(102))),
            RxNumbers = new List<RxNumberInfo> { new RxNumberInfo { RxNumber = rxNumber, RxEntryMethod = 1 } }
        };

        /// <summary>
        /// Starts async app work on the phone's thread and lets its main loop run until idle.
        /// </summary>
        Task<T> Start<T>(Func<Task<T>> work)
        {
            // Run starts the work and returns its task. app.Do("screen") then runs the phone's
            // loop until idle so the task can finish.
            Task<T> task = app.Run(work);
            app.Do("screen");
            return task;
        }

        /// <summary>
        /// The number of the nth numbered screen line that contains text.
        /// </summary>
        static int Num(string screen, string text, int nth = 0) =>
            screen.Split('\n').Select(l => Regex.Match(l, @"^\s*(\d+)\. (.*)")).Where(m => m.Success && m.Groups[2].Value.Contains(text))
                .Select(m => int.Parse(m.Groups[1].Value)).ElementAt(nth);

        string Tap(string text, int nth = 0) => app.Do("tap " + Num(app.Do("screen"), text, nth));

        string Type(string entry, string text, int nth = 0) => app.Do($"type {Num(app.Do("screen"), entry, nth)} {text}");

        static string Screen(string output) => output.Substring(output.LastIndexOf("== ", StringComparison.Ordinal));

        static string[] Boxes(string screen) =>
            Regex.Matches(screen, @"entry Rx Number: (.*)").Select(m => m.Groups[1].Value.Trim()).ToArray();

        /// <summary>
        /// A Code 128 barcode of text, written with ZXing.Net as a BMP file.
        /// </summary>
        static string WriteBarcode(string text)
        {
            var options = new ZXing.Common.EncodingOptions { Width = 300, Height = 80, Margin = 10 };
            var matrix = new ZXing.BarcodeWriterGeneric { Format = ZXing.BarcodeFormat.CODE_128, Options = options }.Encode(text);
            // BMP rows are padded to a multiple of four bytes. For example, width 10 gives 30
            // bytes, then (30+3)&~3 = 32.
            int width = matrix.Width, height = matrix.Height, stride = (width * 3 + 3) & ~3;
            string path = Path.Combine(Path.GetTempPath(), $"rx-{Guid.NewGuid():N}.bmp");
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(new[] { (byte)'B', (byte)'M' });
                // The header fields follow the BMP layout for an uncompressed 24-bit image. The
                // value 1 | 24 << 16 packs the plane count and the bit depth into one int.
                foreach (int value in new[] { 54 + stride * height, 0, 54, 40, width, height, 1 | 24 << 16, 0, stride * height, 2835, 2835, 0, 0 })
                    file.Write(value);
                // Rows are written from the bottom up, as BMP stores them. A light module becomes
                // white in all three channels, while dark modules and padding bytes stay 0.
                for (int y = height - 1; y >= 0; y--)
                    for (int x = 0; x < stride; x++)
                        file.Write(x < width * 3 && !matrix[x / 3, y] ? (byte)255 : (byte)0);
            }
            return path;
        }
    }
}

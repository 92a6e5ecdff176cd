/*
 * Walks the patient side of the app through the fixture's text screen. Each step finds a numbered
 * line by its text and sends it a tap, type or answer command. Meanwhile the fixture's server is
 * read or edited directly to set up accounts, links, prescriptions and sessions. The field s
 * always holds the latest screen, so N, Tap and Type only see what the last command returned. A
 * changed timeout or autofill flag is put back in finally, while FreshRefill resets one
 * prescription and the stored store choices before a test uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls.PrescriptionHistoryItemConverter;
using TorvaNia.Base.UIControls.PrescriptionItemConverter;
using TorvaNia.Base.ViewModels;
using TorvaNia.Base.Views;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// Issue 7: the patient list and PIN, adding and removing a patient (J9), prescriptions,
    /// detail and the session timeout (J10), and the batch refill from the profile (J13).
    /// </summary>
    [Collection("Phone")]
    public class PatientTests
    {
        readonly PhoneFixture app;
        /// <summary>
        /// The latest screen text: N searches it, while Tap, Type and the answer commands replace
        /// it.
        /// </summary>
        string s;

        public PatientTests(PhoneFixture app)
        {
            this.app = app;
        }

        /// <summary>The number of the first screen line after line `after` that contains text.</summary>
        int N(string text, int after = 0)
        {
            // Screen lines look like "  12. (tap) ...", and Multiline lets ^ and $ match at each
            // line. For example, with lines "3. row: A" and "5. action: Delete", N("action", 3)
            // returns 5, because only numbers above after are taken.
            foreach (Match m in Regex.Matches(s, @"^\s*(\d+)\. (.*)$", RegexOptions.Multiline))
                if (int.Parse(m.Groups[1].Value) > after && m.Groups[2].Value.Contains(text))
                    return int.Parse(m.Groups[1].Value);
            // The failure message carries the whole screen, so a missing line can be seen in the
            // test output.
            throw new Xunit.Sdk.XunitException($"'{text}' is not on the screen:\n{s}");
        }

        void Tap(string text, int after = 0) => s = app.Do($"tap {N(text, after)}");
        /// <summary>
        /// The label's line is found first, then the first "entry" line below it, so the text goes
        /// into the box under that label and not into an earlier box.
        /// </summary>
        void Type(string label, string text) => s = app.Do($"type {N("entry", N(label))} {text}");

        /// <summary>From the home page, signed out, to janedoe's patient list.</summary>
        void Login()
        {
            // The user is signed out and the app is sent home, so the login path starts from the
            // same place every time.
            app.Run(() => { AccountController.ClearUser(); NavController.GoHome(); });
            s = app.Do("screen");
            Tap("(tap) My Prescriptions");
            Type("Username", "janedoe");
            Type("Password", "Password1");
            Tap("[Log In]");
            // A fingerprint prompt may follow a login; it is declined so the flow goes on to the
            // patient list.
            if (s.Contains("?? fingerprint"))
                s = app.Do("answer no");
            Assert.Contains("== PatientList", s);
        }

        [Fact]
        public void PatientListValidatesByPinAndAddsAndRemovesAPatient()
        {
            var account = app.Server.AccountByName("janedoe");
            var john = app.Server.Patients.First(p => p.FirstName == "John");
            var alex = app.Server.Patients.First(p => p.FirstName == "Alex");
            // One linked patient is left unactivated and another is unlinked, so the list shows a
            // Validate row and there is a patient left to add. The server's account is changed for
            // every later test as well.
            account.Patients.First(l => l.Token == john.Token).Activated = false;
            account.Patients.RemoveAll(l => l.Token == alex.Token);

            Login();
            // Activated patients are listed above those still waiting for validation.
            Assert.True(N("row: Jane Doe") < N("row: John Doe | Validate"));
            Tap("(tap) Patient John Doe");
            // A wrong PIN comes first, to show the error alert. Send PIN then asks for
            // confirmation, and the server's outbox gets a message ending with the real PIN, which
            // is typed next.
            Type("Enter the PIN", "9999");
            Tap("[Submit]");
            Assert.Contains("The PIN is not correct", s);
            s = app.Do("answer OK");
            Tap("(tap) Patient John Doe");
            Tap("[Send PIN]");
            s = app.Do("answer Send");
            Assert.Contains("A new PIN was sent to the phone number ending in", s);
            Assert.EndsWith($"is {john.Pin}.", app.Server.Outbox.Last());
            s = app.Do("answer OK");
            Tap("(tap) Patient John Doe");
            Type("Enter the PIN", john.Pin);
            Tap("[Submit]");
            s = app.Do("answer OK");
            Assert.Contains("== PatientPrescriptions: John Doe", s);

            // Back from the prescriptions to the patient list, where Add Patient is shown.
            s = app.Do("back");
            Tap("[Add Patient]");
            Type("First Name", "Alex");
            Type("Last Name", "Doe");
            Type("Rx Number", "1000041");
            // The store is found by a ZIP search, and the confirmation prompt is answered Yes
            // before the date of birth and password are typed.
            Tap("(tap) Your Store");
            Type("ZIP Code", "60614");
            Tap("[Continue]");
            Tap("(tap) 2400 N Clark St");
            Tap("[Choose This Store]");
            s = app.Do("answer Yes");
            Type("Date of Birth", "02/14/2015");
            Type("Your Password", "Password1");
            Tap("[Add Patient]");
            Assert.Contains("row: Alex Doe | Validate", s);
            // Adding the patient must also create the link in the server's account, not just a row
            // on the screen.
            Assert.Contains(account.Patients, l => l.Token == alex.Token);

            // The delete action is searched below that patient's row, so the tap hits that row's
            // action and not one belonging to an earlier row.
            Tap("action: Delete", N("row: Alex Doe"));
            s = app.Do("answer Yes");
            Assert.Contains("== PatientList", s);
            Assert.DoesNotContain("Alex Doe", s);
            Assert.DoesNotContain(account.Patients, l => l.Token == alex.Token);
        }

        [Fact]
        public void PrescriptionsShowGroupsHistoryAndADetailThatCallsStoreAndPrescriber()
        {
            // FindRx returns a pair; its second item gives the store and the prescriber whose
            // phone numbers the detail page must dial.
            var (_, rx) = app.Server.FindRx("1000005");
            Login();
            Tap("(tap) Patient Jane Doe");
            Assert.Contains("== PatientPrescriptions: Jane Doe", s);
            // Section headings come before their members: Ready for Pickup above the drug, and
            // Ready to Refill above Filled.
            Assert.True(N("Ready for Pickup") < N("Levothyroxine") && N("Ready to Refill") < N("Filled"));
            Tap("(tap) History");
            Assert.Contains("You Paid", s);
            Tap("(tap) Prescriptions");
            Tap("(tap) Levothyroxine 50 mcg tablet");
            Assert.Contains("== PatientPrescriptionDetail: Levothyroxine 50 mcg tablet", s);
            Tap("[Call Store]");
            // An "[open] tel:" line on the screen shows that the app asked the phone to open a tel
            // link with that number.
            Assert.Contains("[open] tel:" + app.Server.Store(rx.Store).vcPharmacyPhone, s);
            Tap("[Call Prescriber]");
            Assert.Contains("[open] tel:" + rx.Prescriber.Phone, s);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void InactivityClosesTheDetailAndTheProfileAndLogsOut(bool cancelledStoreTransfer)
        {
            // The limit is kept and put back in finally. It is shortened to 2 seconds, so waiting
            // 3.5 seconds goes past it with room to spare, even after the timer restarts at the
            // Cancel.
            var limit = AppConfigs.PatientProfileLimit;
            try
            {
                app.Run(() => AppConfigs.PatientProfileLimit = TimeSpan.FromSeconds(2));
                FreshRefill();
                Login();
                Tap("(tap) Patient Jane Doe");
                if (cancelledStoreTransfer)
                {
                    // Two stores' prescriptions: Cancel on the store transfer prompt restarts the timer.
                    Tap("check off", N("(tap) Lisinopril"));
                    Tap("check off", N("(tap) Metformin"));
                    Tap("[Refill (2)]");
                    s = app.Do("answer Cancel");
                }
                else
                    Tap("(tap) Levothyroxine 50 mcg tablet");
                Thread.Sleep(3500);
                s = app.Do("screen");
                // Timing out, from either the detail page or the prescriptions page, ends on the
                // prescriptions page with the alert. OK then goes home with the user logged out.
                Assert.Contains("== PatientPrescriptions", s);
                Assert.Contains("logged out after a period of inactivity", s);
                s = app.Do("answer OK");
                Assert.StartsWith("== HomePage", s);
                Assert.False(app.Run(() => AccountController.IsLoggedIn));
            }
            finally
            {
                app.Run(() => AppConfigs.PatientProfileLimit = limit);
            }
        }

        [Fact]
        public void AnExpiredSessionOnTheProfileLogsOut()
        {
            Login();
            // Clearing the server's sessions, under its lock, makes the app's stored session
            // unknown, so the next profile request is refused and the app must log out.
            lock (app.Server)
                app.Server.Sessions.Clear();
            Tap("(tap) Patient Jane Doe");
            Assert.Contains("== AccountLogin", s);
            Assert.Contains("Your session has expired", s);
            Assert.False(app.Run(() => AccountController.IsLoggedIn));
            app.Do("answer OK");
        }

        /// <summary>Rx 1000001 refillable at store 102 again, and no store remembered on the phone.</summary>
        TorvaNia.Server.RxRecord FreshRefill()
        {
            // The prescription is set back to filled at store 102 with three refills, so it shows
            // as refillable at that store whatever an earlier test did to it.
            var (_, rx) = app.Server.FindRx("1000001");
            rx.Status = "filled";
            rx.Store = 102;
            rx.RefillsRemaining = 3;
            app.Run(() =>
            {
                // Both store keys are removed, so neither a favourite nor a previously selected
                // store can override the prescription's own store.
                Application.Current.Properties.Remove("selectStore");
                Application.Current.Properties.Remove("currentSelectedStore");
            });
            return rx;
        }

        [Fact]
        public void CheckedPrescriptionsAreRefilledThroughPickupTimeAndReview()
        {
            FreshRefill();
            Login();
            Tap("(tap) Patient Jane Doe");
            Tap("check off", N("(tap) Lisinopril"));
            // The button's count shows how many rows are checked.
            Tap("[Refill (1)]");
            Assert.Contains("== RefillPickupTime", s);
            Tap("[Continue]");
            Assert.Contains("== RefillReview", s);
            Assert.Contains("Lincoln Park", s);
            Tap("[Submit]");
            Assert.Contains("1000001 | Refill submitted", s);
            var batch = app.Server.Batches.Values.Last();
            Assert.True(batch.Submitted);
            // A refill started from the profile must reach the server with the SelectedFromProfile
            // entry method.
            Assert.Equal(("1000001", (int)RxEntryMethod.SelectedFromProfile), (batch.Items.Single().Number, batch.Items.Single().EntryMethod));
        }

        [Fact]
        public void DecliningTheAutofillPromptUnchecksThePrescription()
        {
            var rx = FreshRefill();
            // Checking an autofill prescription raises a prompt. No must leave it unchecked with
            // no Refill button, and Yes must check it. The flag is cleared in finally.
            rx.Autofill = true;
            try
            {
                Login();
                Tap("(tap) Patient Jane Doe");
                Tap("check off", N("(tap) Lisinopril"));
                s = app.Do("answer No");
                // The search starts at that prescription's line, so the "check off" found belongs
                // to that row or one below it, not to a row above.
                Assert.Contains("check off", s.Substring(s.IndexOf("(tap) Lisinopril")));
                Assert.DoesNotContain("[Refill (", s);
                Tap("check off", N("(tap) Lisinopril"));
                s = app.Do("answer Yes");
                Assert.Contains("[Refill (1)]", s);
            }
            finally
            {
                rx.Autofill = false;
            }
        }

        [Theory]
        [InlineData("1234", true)]
        [InlineData("", false)]
        [InlineData("  ", false)]
        [InlineData("12a4", false)]
        [InlineData("١٢٣٤", false)]
        public void OnlyAsciiDigitsAreAPin(string pin, bool valid)
        {
            // Only ASCII digits count. Empty text, spaces, a letter among digits, and digits from
            // another script must all be refused.
            Assert.Equal(valid, app.Run(() => AccountController.IsValidPIN(pin)));
        }

        [Fact]
        public void ConvertersFormatPrescriptionsInThePhonesCulture()
        {
            // The converters run on the phone's thread, so they format with the phone's culture.
            var texts = app.Run(() =>
            {
                var p = new PatientProfile { drugName = " Lisinopril ", expires = new DateTime(2027, 7, 2), refillsRemaining = "3" };
                var sold = new PatientProfileHistory { lastSold = new DateTime(2026, 11, 13), patientPay = "12.5", isAutofill = 1 };
                var none = new PatientProfileHistory { lastSold = DateTime.MinValue, patientPay = "", isAutofill = 2 };
                return new[]
                {
                    PrescriptionConverter.ConvertName(p), PrescriptionConverter.ConvertRx(p), PrescriptionConverter.ConvertExpires(p),
                    PrescriptionConverter.ConvertExpires(p, true), PrescriptionConverter.ConvertRefills(p),
                    PrescriptionHistoryConverter.ConvertSold(sold), PrescriptionHistoryConverter.ConvertPatientPay(sold),
                    PrescriptionHistoryConverter.ConvertAutofill(sold), PrescriptionHistoryConverter.ConvertSold(none),
                    PrescriptionHistoryConverter.ConvertPatientPay(none), PrescriptionHistoryConverter.ConvertAutofill(none)
                };
            });
            // Expected results: the name is trimmed, the Rx is empty when no number is set, and
            // the expiry has a short and a long form. Pay of "12.5" becomes "$12.50", isAutofill 1
            // gives "Yes" and 2 gives "No", and a MinValue sale date or an empty pay gives empty
            // text.
            Assert.Equal(new[] { "Lisinopril", "", "7/2/2027", "Friday, July 2, 2027", "3", "11/13/2026", "$12.50", "Yes", "", "", "No" }, texts);
        }

        [Fact]
        public void StartBatchRefillFillsStoreContactAndProfileRxNumbers()
        {
            FreshRefill();
            var jane = app.Server.Patients.First(p => p.FirstName == "Jane");
            // The same server token serves as both user and patient token for this account.
            var patient = new AccountPatient { idUserToken = jane.Token, idPatientToken = jane.Token, vcFirstName = "Jane", vcLastName = "Doe" };
            var refills = new List<PatientProfile>
            {
                new PatientProfile { rxNum = "1000001", iStoreID = 102, facilityID = "0102" },
                new PatientProfile { rxNum = "1000004", iStoreID = 101, facilityID = "0101" }
            };
            Task<ContentPage> page = null;
            // StartBatchRefill returns a task, which is started inside Run. The app.Do that
            // follows runs the phone's loop so the task can finish before Result is read.
            app.Run(() => { page = AccountController.StartBatchRefill(refills, patient, false); });
            app.Do("screen");
            var model = ((PickupTimeViewModel)page.Result.BindingContext).Refill;

            // With no stored store, the first prescription's store (102) is taken and also saved
            // under currentSelectedStore.
            Assert.Equal(102, model.SelectedStore.iStoreID);
            Assert.True(app.Run(() => Application.Current.Properties.ContainsKey("currentSelectedStore")));
            Assert.True(model.bFromBatchRefill && model.IsFinishedContact && model.IsFinishedRxNumber && !model.bTreatAsTransfer);
            Assert.Equal(("Jane", "Doe", jane.Token), (model.Contact.nvcFirstName, model.Contact.nvcLastName, model.Contact.idPatientToken));
            // Each number keeps its facility id as vcCompanyStoreID and gets entry method 3.
            Assert.Equal(new[] { "1000001 3 0102", "1000004 3 0101" }, model.RxNumbers.Select(r => $"{r.RxNumber} {r.RxEntryMethod} {r.vcCompanyStoreID}"));

            // A favourite store wins over the Rx's store; as a transfer it skips the pickup time.
            app.Run(() =>
            {
                // The favourite is stored as JSON carrying only the store id. It is removed at the
                // end so later tests start without it.
                Application.Current.Properties["selectStore"] = "{\"iStoreID\":105}";
                page = AccountController.StartBatchRefill(refills, patient, true);
            });
            app.Do("screen");
            var review = Assert.IsType<RefillReview>(page.Result);
            Assert.Equal(105, review.Data.SelectedStore.iStoreID);
            Assert.True(review.Data.bTreatAsTransfer);
            app.Run(() => Application.Current.Properties.Remove("selectStore"));
        }
    }
}

/*
 * Runs the account jobs on the shared phone fixture. Each test drives the app through numbered
 * screen dumps, which the fixture returns as text, and then checks the resulting screens and the
 * server's records. Start puts the app in a known signed-out state. Line turns a visible label
 * into the number that the "tap" and "type" commands take. Tests that change server records take a
 * lock on app.Server while doing so. Tests that change shared flags or accounts put them back in
 * finally blocks, because every test in the "Phone" collection uses the same app and server.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using TorvaNia.Server;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// Jobs J4-J8: log in and out, create an account, recover and change passwords, biometric
    /// login and settings, run from the phone's screen against the server stand-in.
    /// </summary>
    [Collection("Phone")]
    public class AccountTests
    {
        /// <summary>
        /// One fixture serves the whole collection, so any state a test leaves behind (flags,
        /// stored credentials, server records) is what the next test starts with.
        /// </summary>
        readonly PhoneFixture app;

        public AccountTests(PhoneFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Builds the SecureStorage key from the brand name, so the key always has the form
        /// BrandName_rxtouch_name. Start removes the same two keys that J7 reads back.
        /// </summary>
        static string Key(string name) => $"{AppText.Get("BrandName")}_rxtouch_{name}";

        // Signed out on the home page of the PRILALIO build, with no biometric login stored.
        void Start(bool useFingerprint = false)
        {
            // Every field that a login or the fingerprint choice can set is reset here, so each
            // test begins signed out on the home page whatever the test before it left.
            app.Run(() =>
            {
                AccountController.ClearUser();
                AppConfigs.IsSynoLin = false;
                SessionSettings.UseFingerPrint = useFingerprint;
                SecureStorage.Remove(Key("username"));
                SecureStorage.Remove(Key("pw"));
                NavController.GoHome();
            });
            // Reads the screen once after the navigation and discards the text.
            app.Do("screen");
        }

        // The number of the first screen line holding text; with entry, of the first entry after it.
        static int Line(string screen, string text, bool entry = false)
        {
            // Keeps only the numbered lines of the dump, such as "  12. entry Username"; headers
            // like "== PageName" have no number and can't be matched.
            var lines = screen.Split('\n').Where(l => Regex.IsMatch(l, @"^ *\d+\. ")).ToList();
            int i = lines.FindIndex(l => l.Contains(text));
            // A missing label fails the test here and prints the whole screen, instead of failing
            // later on an index of -1.
            Assert.True(i >= 0, $"no \"{text}\" on\n{screen}");
            if (entry)
                i = lines.FindIndex(i, l => l.Contains(". entry "));
            // For "  12. entry Username", Trim and Split('.') leave "12", which gives 12.
            return int.Parse(lines[i].Trim().Split('.')[0]);
        }

        // The check box on the line after the label.
        static bool Checked(string screen, string label) => Regex.IsMatch(screen, $@"(?m)^ *{Line(screen, label) + 1}\. check on");

        /// <summary>
        /// Uses the screen text it is given and does not read a fresh one, so the numbering must
        /// still match the page. J8 relies on this when it taps boxes with the settings dump taken
        /// earlier.
        /// </summary>
        string TapBox(string screen, string label) => app.Do("tap " + (Line(screen, label) + 1));

        bool LoggedIn => app.Run(() => AccountController.IsLoggedIn);

        /// <summary>
        /// Reads a fresh screen before every tap, so numbers never come from a stale page. It
        /// returns whatever the fixture reports after the tap, usually the next screen or an alert.
        /// </summary>
        string Tap(string text) => app.Do("tap " + Line(app.Do("screen"), text));

        void Fill(params string[] labelsAndTexts)
        {
            // The screen is read once for all pairs, so typing must not renumber the page's lines.
            // A later pair for the same label is typed after the earlier one, and the tests expect
            // it to replace that text.
            string screen = app.Do("screen");
            // The arguments alternate label, text; an odd count would read past the end of the
            // array.
            for (int i = 0; i < labelsAndTexts.Length; i += 2)
                app.Do($"type {Line(screen, labelsAndTexts[i], true)} {labelsAndTexts[i + 1]}");
        }

        // From the home page or the login page.
        string LogIn(string user, string password)
        {
            // The check means that calling this from the login page itself, as the failed-login
            // and retry steps do, does not tap away from that page.
            if (!app.Do("screen").StartsWith("== AccountLogin"))
                Tap("My Prescriptions");
            Fill("Username", user, "Password", password);
            return Tap("[Log In]");
        }

        /// <summary>
        /// First throws when no account has that user name, so a test that removed or renamed an
        /// account fails loudly here.
        /// </summary>
        AccountRecord Account(string user) => app.Server.Accounts.First(a => a.UserName == user);

        void RestoreSam()
        {
            // Puts back the account's password and the temporaryPassword flag that J6 changes, so
            // each J6 test and any later login start from the same account state.
            lock (app.Server)
                (Account("samsmith").Password, Account("samsmith").Metadata["temporaryPassword"]) = ("TempPass9", "True");
        }

        [Fact]
        public void J4_LogInShowsThePatientsAndEachLogOutSignsOut()
        {
            Start();
            string screen = LogIn("janedoe", "Password1");
            Assert.StartsWith("== PatientList", screen);
            Assert.Contains("row: Jane Doe", screen);
            Assert.Contains("row: John Doe", screen);
            // Logging out from the patient list returns to the home page; the menu route below is
            // checked the same way.
            Assert.StartsWith("== HomePageA", Tap("[Log Out]"));
            Assert.False(LoggedIn);

            LogIn("janedoe", "Password1");
            Tap("menu list button");
            Assert.StartsWith("== HomePageA", Tap("(tap) Log Out"));
            Assert.False(LoggedIn);

            // A brand with one patient per account goes straight to that patient's prescriptions.
            app.Run(() => Features.IsOnePatientPerAccount = true);
            try
            {
                Assert.StartsWith("== PatientPrescriptions: Jane Doe", LogIn("janedoe", "Password1"));
            }
            finally
            {
                app.Run(() => Features.IsOnePatientPerAccount = false);
            }
        }

        [Theory]
        [InlineData("janedoe", "", "Please enter your username and password.")]
        [InlineData("janedoe", "password1", "The user name or password is incorrect.")]
        public void LogInRefusesMissingOrWrongCredentials(string user, string password, string message)
        {
            Start();
            string screen = LogIn(user, password);
            Assert.StartsWith("== AccountLogin", screen);
            Assert.Contains(message, screen);
            Assert.False(LoggedIn);
        }

        [Fact]
        public void AnExpiredSessionSignsTheUserOut()
        {
            Start();
            LogIn("janedoe", "Password1");
            lock (app.Server)
                app.Server.Sessions.Clear();
            string screen = Tap("Patient Jane Doe");
            Assert.StartsWith("== AccountLogin", screen);
            Assert.Contains("Your session has expired. Please log in again.", screen);
            Assert.False(LoggedIn);

            // Without a session the account's patients can't be read either.
            app.Do("answer OK");
            LogIn("janedoe", "Password1");
            lock (app.Server)
                app.Server.Sessions.Clear();
            // Goes home directly, without logging out, so the app still believes it is signed in
            // when the next tap reads the account's patients.
            app.Run(() => NavController.GoHome());
            Assert.Contains("Your session has expired. Please log in again.", Tap("My Prescriptions"));
            Assert.False(LoggedIn);
            app.Do("answer OK");
        }

        [Fact]
        public void J5_CreateAnAccountWithAStoreFromTheLocatorThenLogIn()
        {
            Start();
            lock (app.Server)
                app.Server.Accounts.RemoveAll(a => a.UserToken == new Guid("a1000000-0000-4000-8000-000000000004"));
            Tap("My Prescriptions");
            Assert.StartsWith("== CreateAccountTOS", Tap("[Create Account]"));
            Tap("[View Terms of Service]");
            // Answering Yes to the prompt makes the app open the terms link, which the fixture
            // reports as an "[open]" line.
            Assert.Contains("[open] https://www.torvania.example.com/terms", app.Do("answer Yes"));
            Tap("[Accept]");
            Fill("First Name", "Maria", "Last Name", "Garcia", "Date of Birth", "07/21/1990", "Rx Number", "1000031",
                "Email", "maria.garcia@example.com", "Username", "mariag", "Password", "Maria2024", "Confirm", "Maria2024");

            Assert.StartsWith("== StoreSearch", Tap("Your Store"));
            Fill("ZIP Code", "60540");
            Tap("[Continue]");
            // The ZIP search lists the stores as rows, and the row is picked by its street text.
            Assert.StartsWith("== StoreDetails", Tap("(tap) 200 S Washington St"));
            Tap("[Choose This Store]");
            // Choosing a store asks for confirmation; after Yes the form comes back showing the
            // chosen store's name.
            string screen = app.Do("answer Yes");
            Assert.StartsWith("== CreateAccount", screen);
            Assert.Contains("TorvaNia Pharmacy Naperville", screen);

            Assert.Contains("Your account has been created.", Tap("[Create Account]"));
            Assert.Contains("row: Maria Garcia", Tap("[View Patients]"));

            Tap("[Log Out]");
            Assert.Contains("row: Maria Garcia", LogIn("mariag", "Maria2024"));
        }

        [Theory]
        [InlineData("Last Name", "", "CreateAccount_NoInfo")]
        [InlineData("Date of Birth", "01/01/2999", "Label_InvalidBirthdate")]
        [InlineData("Rx Number", "10000-31", "Label_InvalidRxNumber")]
        [InlineData("Email", "maria.garcia@example", "Label_InvalidEmail")]
        [InlineData("Confirm", "Maria2025", "CreateAccount_PasswordNoMatch")]
        public void CreateAccountFormRefusesBadInput(string label, string text, string messageKey)
        {
            Start();
            int accounts = app.Server.Accounts.Count;
            // Opens the form with the terms already accepted and store 105 chosen, which skips the
            // terms and store-locator steps, so only the typed fields can make the submit fail.
            app.Run(() => NavController.SwitchPage(new CreateAccount(new CreateAccountModel { IsAcceptedTOS = true, SelectedStore = new CompanyStore { iStoreID = 105 } }), true, 0));
            // Every field starts valid, and the pair from the theory is typed last so it
            // overwrites that one field. The user name differs from J5's so that the new account
            // can't clash with that one.
            Fill("First Name", "Maria", "Last Name", "Garcia", "Date of Birth", "07/21/1990", "Rx Number", "1000031",
                "Email", "maria.garcia@example.com", "Username", "mariag2", "Password", "Maria2024", "Confirm", "Maria2024", label, text);
            Assert.Contains(AppResources.Get(messageKey), Tap("[Create Account]"));
            // An unchanged account count shows the refusal happened and no account was created.
            Assert.Equal(accounts, app.Server.Accounts.Count);
        }

        [Fact]
        public void J6_ResetThePasswordWithTheAccountDetails()
        {
            Start();
            try
            {
                Tap("My Prescriptions");
                Assert.StartsWith("== PasswordRecovery", Tap("[Forgot Password?]"));
                Fill("Username", "samsmith", "Last Name", "Smith", "Email", "sam.smith@example.com", "Phone", "847-555-0122",
                    "ZIP Code", "60614", "New Password", "SamReset1", "Confirm", "SamReset1");
                // The first attempt has a ZIP code that doesn't match the account, so the reset is
                // refused. Only the ZIP is then corrected and the other entries keep their text.
                Assert.Contains("The account details do not match our records.", Tap("[Reset Password]"));
                app.Do("answer OK");
                Fill("ZIP Code", "60201");
                Assert.Contains("Your password has been changed.", Tap("[Reset Password]"));
                Assert.StartsWith("== AccountLogin", app.Do("answer OK"));
                Assert.Contains("row: Sam Smith", LogIn("samsmith", "SamReset1"));
            }
            finally
            {
                RestoreSam();
            }
        }

        [Fact]
        public void J6_SynoLinRecoversNameAndPasswordAndTheTemporaryPasswordMustBeChanged()
        {
            Start();
            // The flag is turned off again in the finally below, whatever the test ends with.
            app.Run(() => AppConfigs.IsSynoLin = true);
            try
            {
                Tap("My Prescriptions");
                Tap("[Forgot Username?]");
                Fill("Email", "nobody@example.com");
                Assert.Contains("No account uses that email address.", Tap("[Send Username]"));
                app.Do("answer OK");
                Fill("Email", "sam.smith@example.com");
                Assert.Contains("Your username has been sent to your email.", Tap("[Send Username]"));
                // The test server records sent emails in Outbox, and the last one must carry the
                // user name.
                Assert.Contains("Your user name: samsmith", app.Server.Outbox.Last());
                app.Do("answer OK");

                Tap("[Forgot Password?]");
                Fill("Username", "samsmith");
                Assert.Contains("A temporary password was sent to sam.smith@example.com.", Tap("[Send Reset Link]"));
                app.Do("answer OK");

                // The temporary password is read from the server's account record after the reset.
                string temporary = Account("samsmith").Password;
                string screen = LogIn("samsmith", temporary);
                Assert.StartsWith("== SynoLinChangePassword", screen);
                // The change-password page has no Cancel button, so a user logged in with a
                // temporary password can't get past it without changing the password.
                Assert.DoesNotContain("[Cancel]", screen);
                // Confirm differs from New Password by one character, so the first attempt fails
                // and only Confirm is retyped.
                Fill("Old Password", temporary, "New Password", "SamNew123", "Confirm", "SamNew124");
                Assert.Contains("The passwords do not match.", Tap("[Change Password]"));
                app.Do("answer OK");
                Fill("Confirm", "SamNew123");
                Assert.Contains("Your password has been changed.", Tap("[Change Password]"));
                Assert.StartsWith("== HomePageA", app.Do("answer OK"));
                Assert.Equal("SamNew123", Account("samsmith").Password);
                // The Metadata flag is compared as the string "False", the form RestoreSam sets
                // back to "True".
                Assert.Equal("False", (string)Account("samsmith").Metadata["temporaryPassword"]);
            }
            finally
            {
                app.Run(() => AppConfigs.IsSynoLin = false);
                RestoreSam();
            }
        }

        [Fact]
        public void J7_ALogInKeptAfterAFingerprintLogsInNextTimeAndANoTurnsItOff()
        {
            Start(useFingerprint: true);
            // With UseFingerPrint on, a successful login raises the biometric prompt, and the
            // answer decides whether the credentials are kept.
            Assert.Contains("?? fingerprint", LogIn("janedoe", "Password1"));
            Assert.StartsWith("== PatientList", app.Do("answer yes"));
            Assert.Equal("janedoe", app.Run(() => SecureStorage.GetAsync(Key("username")).Result));
            Tap("[Log Out]");

            // With credentials stored, opening My Prescriptions offers the biometric login, and
            // accepting it signs in without typing.
            Assert.Contains("?? fingerprint: Log in with biometrics", Tap("My Prescriptions"));
            Assert.StartsWith("== PatientList", app.Do("answer yes"));
            Assert.True(LoggedIn);

            // A password changed since is stored again, after a fingerprint, by the next log in.
            lock (app.Server)
                Account("janedoe").Password = "Password2";
            try
            {
                Tap("[Log Out]");
                Tap("My Prescriptions");
                // Declines the biometric prompt and dismisses the alert that follows, which leaves
                // the login page for a typed login.
                app.Do("answer no");
                app.Do("answer OK");
                Assert.Contains("?? fingerprint", LogIn("janedoe", "Password2"));
                app.Do("answer yes");
                Assert.Equal("Password2", app.Run(() => SecureStorage.GetAsync(Key("pw")).Result));
            }
            finally
            {
                lock (app.Server)
                    Account("janedoe").Password = "Password1";
            }

            Start(useFingerprint: true);
            LogIn("janedoe", "Password1");
            // Answering no to the prompt turns the fingerprint setting off and clears the stored
            // user name.
            Assert.StartsWith("== PatientList", app.Do("answer no"));
            Assert.False(app.Run(() => SessionSettings.UseFingerPrint));
            Assert.Null(app.Run(() => SecureStorage.GetAsync(Key("username")).Result));
        }

        [Fact]
        public void J8_SettingsOpensLinksAndTurnsTextMessagesOnAndOff()
        {
            Start();
            lock (app.Server)
            {
                // Starts with text messages off on the account, so the box is unchecked when
                // Settings opens.
                Account("janedoe").SmsNumber = null;
                Account("janedoe").Metadata["smsenabled"] = "0";
            }
            LogIn("janedoe", "Password1");
            Tap("menu list button");
            string screen = Tap("(tap) Settings");
            foreach (string text in new[] { "Push Notifications", "Biometric Login", "Text Message Alerts", "[Reset Password]", "[Privacy Policy]",
                "[HIPAA Notice]", "[Terms of Service]", "[Send Feedback]", "[Call Support]", "Version" })
                Assert.Contains(text, screen);
            Tap("[Privacy Policy]");
            Assert.Contains("[open] https://www.torvania.example.com/privacy", app.Do("answer Yes"));
            Assert.Contains("[open] mailto:feedback@torvania.example.com", Tap("[Send Feedback]"));
            Assert.Contains("[open] tel:8005550100", Tap("[Call Support]"));
            // Whatever the push setting is at the start, one tap must invert the handler's flag;
            // the second tap puts it back.
            bool push = Checked(screen, "Push Notifications");
            Assert.Equal(push, app.Run(() => DependencyService.Get<IPushHandler>().PushNotificationsEnabled));
            TapBox(screen, "Push Notifications");
            Assert.Equal(!push, app.Run(() => DependencyService.Get<IPushHandler>().PushNotificationsEnabled));
            TapBox(screen, "Push Notifications");

            // Checking the text-message box opens the page where the mobile number is linked.
            Assert.StartsWith("== SettingsSMSLink", TapBox(screen, "Text Message Alerts"));
            Fill("Mobile", "555-0199");
            // Seven digits are refused; the second number is accepted because the stored value
            // holds only its digits, ten of them.
            Assert.Contains("Please enter a valid 10-digit phone number.", Tap("[Continue]"));
            app.Do("answer OK");
            Fill("Mobile", "(312) 555-0199");
            Assert.Contains("We sent a text to the number ending in 0199.", Tap("[Continue]"));
            Assert.Contains("Pending: reply to the text", app.Do("answer OK"));
            Assert.Equal("3125550199", Account("janedoe").SmsNumber);

            // The next login reads the choice back from the account's Metadata.
            Start();
            LogIn("janedoe", "Password1");
            Tap("menu list button");
            screen = Tap("(tap) Settings");
            Assert.True(Checked(screen, "Text Message Alerts"));
            TapBox(screen, "Text Message Alerts");
            // Unchecking asks for confirmation; after Confirm, the number is removed from the
            // account.
            screen = app.Do("answer Confirm");
            Assert.False(Checked(screen, "Text Message Alerts"));
            Assert.Null(Account("janedoe").SmsNumber);
        }
    }
}

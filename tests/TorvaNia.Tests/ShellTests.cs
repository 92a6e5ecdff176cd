/*
 * Drives the app's shell through the shared PhoneFixture. app.Run executes code on the app's
 * thread and returns its result, and app.Do sends a text command (screen, tap N, back, answer X)
 * and returns the printed screen. Rows are found by the number printed before ". " on a screen
 * line, and that number is tapped. All tests in the "Phone" collection share one running app. So
 * each test starts from Home() and puts back what it changed, such as brand fields, rating
 * properties, contact details, menu style and login, in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.ViewModels;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    [Collection("Phone")]
    public class ShellTests
    {
        /// <summary>
        /// Application property keys for the rating countdown and for whether the prompt was shown.
        /// ResetRating removes both.
        /// </summary>
        const string Events = "EventsUntilRatingPrompt";
        const string Shown = "DidShowRatingPrompt";
        readonly PhoneFixture app;

        public ShellTests(PhoneFixture app)
        {
            this.app = app;
        }

        string Home()
        {
            // Clearing the user first means every test starts as a guest, so login-dependent rows
            // show their logged-out form.
            app.Run(() => { AccountController.ClearUser(); NavController.GoHome(); });
            return app.Do("screen");
        }

        // The number of the first (or last) screen line that contains the text.
        static int Line(string screen, string text, bool last = false)
        {
            // Only lines containing ". " count as numbered rows, so header lines that happen to
            // hold the text are skipped. First and Last throw when nothing matches, which fails
            // the test at the lookup.
            var lines = screen.Split('\n').Where(l => l.Contains(text) && l.Contains(". ")).ToList();
            string line = last ? lines.Last() : lines.First();
            // The row number is the text before the first dot, so "  7. Store Locator" gives 7.
            return int.Parse(line.Substring(0, line.IndexOf('.')).Trim());
        }

        void ResetRating() => app.Run(() => { Application.Current.Properties.Remove(Events); Application.Current.Properties.Remove(Shown); });

        [Fact]
        public void SideMenuShowsTheBrandsGroupsAndOpensACustomPage()
        {
            string home = Home();
            // customMenuAOrder puts Message Center (Pharmacy) after Store Locator; homePageGroups leaves Shop out.
            Assert.True(Line(home, "Message Center") > Line(home, "Store Locator"));
            Assert.DoesNotContain("Digital Coupons", home);

            string menu = app.Do("tap " + Line(home, "menu list button"));
            Assert.Contains("Home | Pharmacy | Quick Refill | Transfer Rx | Log In for Rx History | Store | Store Locator | Store Events"
                + " | Health | Health & Wellness | Eye Exam | Shop | Grocery | Digital Coupons | Account | Message Center | Settings", menu);

            // Passing true picks the last row holding the text, so an earlier row with the same
            // words is not the one tapped.
            string page = app.Do("tap " + Line(menu, "(tap) Store Events", true));
            Assert.StartsWith("== WebViewPage: Store Events", page);
            Assert.Contains("web https://www.torvania.example.com/events", page);
            Assert.StartsWith("== HomePageA", app.Do("back"));
        }

        [Fact]
        public void RatingPromptShowsOnTheHomePageAndRateNowOpensTheStorePage()
        {
            string home = Home();
            // A countdown of 0 with the shown flag removed makes the prompt due, as the countdown
            // test below shows. Opening a page and going back home is what brings the prompt up.
            app.Run(() => { Application.Current.Properties[Events] = 0; Application.Current.Properties.Remove(Shown); });
            try
            {
                app.Do("tap " + Line(home, "Eye Exam"));
                string screen = app.Do("back");
                Assert.Contains("-- RateAppDialogView --", screen);

                string answered = app.Do("answer Rate Now");
                Assert.Contains("[open] market://details?id=com.torvania.app", answered);
                Assert.DoesNotContain("RateAppDialogView", answered);
                Assert.True(app.Run(() => MiscUtils.GetAppBoolProperty(Shown)));
            }
            finally
            {
                ResetRating();
            }
        }

        [Theory]
        [InlineData("upgrade", "Upgrade Required!")]
        [InlineData("unknown brand code", "Unknown brand code.")]
        public void AnOutdatedOrFailedStartShowsItsAlertOnTheHomePage(string fault, string alert)
        {
            Home();
            // The brand record that app.Server answers with is edited in place. The edit shows on
            // the next Initialize and is undone in finally.
            var brand = app.Server.Brand;
            try
            {
                if (fault == "upgrade")
                    brand["vcMinVersionAndroid"] = "2.0.0";
                else
                {
                    brand["vcBrandCode"] = "OTHER";
                    // Clearing CompanyInfo makes the restart read the brand again, so it meets the
                    // changed code.
                    app.Run(() => { HomeController.CompanyInfo = null; });
                }
                app.Run(() => NavController.Initialize(NavController.Navigation));
                string screen = app.Do("screen");
                Assert.StartsWith("== HomePageA", screen);
                Assert.Contains("-- AlertView --", screen);
                Assert.Contains(alert, screen);

                string again = app.Do("answer OK");
                if (fault == "upgrade")
                {
                    // The alert comes back until the version is met, opening the store each time.
                    Assert.Contains("[open] https://play.example.com/store/apps/details?id=com.torvania.app", again);
                    Assert.Contains("Upgrade Required!", again);
                }
                else
                {
                    Assert.DoesNotContain("-- AlertView --", again);
                    Assert.Contains("Quick Refill", again);
                }
            }
            finally
            {
                // Restores the brand values and clears both flags a failed start sets. It then
                // dismisses the alert, which in the upgrade case is still showing, and restarts,
                // leaving the home page for the next test.
                brand["vcMinVersionAndroid"] = "0.9.0";
                brand["vcBrandCode"] = "TORVANIA";
                app.Run(() => { HomeController.SetForceUpgrade(null); HomeController.SetStartupError(null); });
                app.Do("answer OK");
                app.Run(() => NavController.Initialize(NavController.Navigation));
                app.Do("screen");
            }
        }

        [Fact]
        public void RatingPromptIsDueAfterTheMinimumEventsAndTheCountStopsAtZero()
        {
            // Starts with nothing stored, so the first ManageRating call sets the countdown
            // itself.
            ResetRating();
            var counts = new List<int>();
            var due = new List<bool>();
            app.Run(() =>
            {
                for (int i = 0; i < 4; i++)
                {
                    due.Add(RateApp.NeedToShowRatingPrompt());
                    RateApp.ManageRating();
                    counts.Add(MiscUtils.GetAppIntProperty(Events));
                }
                due.Add(RateApp.NeedToShowRatingPrompt());
            });
            ResetRating();

            // Four events from nothing stored leave 2, 1, 0 and 0: the count drops by one per
            // event and stops at 0. The prompt is due only once the count has reached 0, so just
            // the fourth and fifth checks say true.
            Assert.Equal(new[] { 2, 1, 0, 0 }, counts);
            Assert.Equal(new[] { false, false, false, true, true }, due);
        }

        /// <summary>
        /// Each row gives the answer, whether an email and a phone number are on file, the page
        /// that should open, the count afterwards, the shown flag and wasAble. Yes opens the store
        /// page and leaves 0. No prefers email over phone and restarts the count at 6, as the
        /// reminder does.
        /// </summary>
        [Theory]
        [InlineData(RateAppAnswer.YES, true, true, "market://details?id=com.torvania.app", 0, true, true)]
        [InlineData(RateAppAnswer.NO, true, true, "mailto:feedback@torvania.example.com?", 6, false, true)]
        [InlineData(RateAppAnswer.NO, false, true, "tel:8005550100", 6, false, true)]
        [InlineData(RateAppAnswer.NO, false, false, null, 6, false, false)]
        [InlineData(RateAppAnswer.REMINDER, true, true, null, 6, false, true)]
        public void RatingAnswersOpenTheirPageAndResetTheCount(RateAppAnswer answer, bool email, bool phone, string opened, int count, bool shown, bool able)
        {
            Home();
            var info = HomeController.CompanyInfo;
            // The original contact details are kept so finally can put them back on the shared
            // CompanyInfo object.
            string feedbackEmail = info.feedbackEmail, supportNumber = info.supportNumber;
            bool wasAble = false;
            try
            {
                app.Run(() =>
                {
                    Application.Current.Properties[Events] = 0;
                    info.feedbackEmail = email ? feedbackEmail : null;
                    info.supportNumber = phone ? supportNumber : null;
                    // wasAble comes back false only in the row where both email and phone are
                    // missing.
                    RateApp.HandleDialogAnswer((int)answer, out wasAble);
                });
                string printed = app.Do("screen");

                if (opened == null)
                    Assert.DoesNotContain("[open]", printed);
                else
                    Assert.Contains("[open] " + opened, printed);
                Assert.Equal(count, app.Run(() => MiscUtils.GetAppIntProperty(Events)));
                Assert.Equal(shown, app.Run(() => MiscUtils.GetAppBoolProperty(Shown)));
                Assert.Equal(able, wasAble);
            }
            finally
            {
                info.feedbackEmail = feedbackEmail;
                info.supportNumber = supportNumber;
                ResetRating();
            }
        }

        [Theory]
        [InlineData(HomePageStyle.StyleA, typeof(MenuA))]
        [InlineData(HomePageStyle.StyleB, typeof(MenuB))]
        [InlineData(HomePageStyle.StyleC, typeof(MenuC))]
        public void EachMenuStyleListsTheRowsInTheBrandsGroupOrder(HomePageStyle style, Type menuType)
        {
            Home();
            // The menu is built and read inside app.Run, and the previous style is restored in
            // finally, so the controls are touched only on the app's thread.
            var (type, rows) = app.Run(() =>
            {
                var saved = HomeController.CurrentSideMenuStyle;
                HomeController.CurrentSideMenuStyle = style;
                try
                {
                    var menu = (Element)HomeController.GetSideMenu();
                    // Inactive rows stay in the tree but are filtered out here, so only the rows a
                    // guest sees are compared.
                    return (menu.GetType(), Rows(menu).Where(r => r.IsActive).Select(r => r.LabelText).ToList());
                }
                finally
                {
                    HomeController.CurrentSideMenuStyle = saved;
                }
            });

            Assert.Equal(menuType, type);
            // Every style must give this same list, so styles differ in menu type but not in which
            // rows show or their order.
            Assert.Equal(new[] { "Home", "Quick Refill", "Transfer Rx", "Log In for Rx History", "Store Locator", "Store Events", "Health & Wellness",
                "Eye Exam", "Grocery", "Digital Coupons", "Message Center", "Settings" }, rows);
        }

        static IEnumerable<ProcessMenuItemViewModel> Rows(Element element)
        {
            // Depth-first walk: a ProcessMenuItem adds its view model, then every logical child is
            // searched. Rows nested in any layout are found in tree order.
            var own = element is ProcessMenuItem row ? new[] { (ProcessMenuItemViewModel)row.BindingContext } : Enumerable.Empty<ProcessMenuItemViewModel>();
            return own.Concat(((IElementController)element).LogicalChildren.SelectMany(Rows));
        }

        /// <summary>
        /// IsSynoLin hides Reset Password and shows Change Password for a logged-in user. The
        /// Patient row changes its label with login.
        /// </summary>
        [Theory]
        [InlineData("Logout", false, false, false, "Log Out")]
        [InlineData("Logout", true, false, true, "Log Out")]
        [InlineData("ResetPassword", false, false, false, "Reset Password")]
        [InlineData("ResetPassword", true, false, true, "Reset Password")]
        [InlineData("ResetPassword", true, true, false, "Reset Password")]
        [InlineData("ChangePassword", true, false, false, null)]
        [InlineData("ChangePassword", true, true, true, null)]
        [InlineData("Patient", false, false, true, "Log In for Rx History")]
        [InlineData("Patient", true, false, true, "My Prescriptions")]
        public void MenuRowsFollowTheLoginState(string title, bool loggedIn, bool synoLin, bool shown, string label)
        {
            Home();
            var row = app.Run(() =>
            {
                // A user holding only a fresh token counts as logged in for these rows.
                AccountController.UserInfo = loggedIn ? new UserAccount { idUserToken = Guid.NewGuid() } : null;
                AppConfigs.IsSynoLin = synoLin;
                try
                {
                    // The row is read after finally has reset login and IsSynoLin, yet must still
                    // reflect them, so the view model takes both when it is constructed.
                    return new ProcessMenuItemViewModel(ProcessControllerFactory.GetProcess(title));
                }
                finally
                {
                    AccountController.ClearUser();
                    AppConfigs.IsSynoLin = false;
                }
            });

            Assert.Equal(shown, row.IsActive);
            // Active rows are 45 high, and hidden rows 0.
            Assert.Equal(shown ? 45 : 0, row.Height);
            if (label != null)
                Assert.Equal(label, row.LabelText);
        }

        [Fact]
        public void WorkHandedToTheMainThreadIsWaitedForAndACountdownStartedAgainFiresOnce()
        {
            // EnsureUIThread is called from a pool thread. The loop sends a screen command every
            // 50 ms until the call returns. The returned ID must then equal the one app.Run
            // reports, showing the work ran on the app's thread before the call returned.
            var call = System.Threading.Tasks.Task.Run(() =>
            {
                int ranOn = 0;
                ThreadsControl.EnsureUIThread(() => ranOn = Environment.CurrentManagedThreadId);
                return ranOn;
            });
            while (!call.Wait(50))
                app.Do("screen");
            Assert.Equal(app.Run(() => Environment.CurrentManagedThreadId), call.Result);

            int calls = 0;
            app.Run(() =>
            {
                // Start, stop, then start again in one run. After the sleep and a screen command,
                // calls must be exactly 1, so the stopped start never fires.
                var timer = new CancelableTimer<int>(1, () => ++calls);
                timer.StartTimer();
                timer.StopTimer();
                timer.StartTimer();
            });
            System.Threading.Thread.Sleep(1500);
            app.Do("screen");
            Assert.Equal(1, calls);
        }

        /// <summary>
        /// Web-page processes replace Eye Exam at the same depth of 3. Link processes leave Eye
        /// Exam showing and only print what they open. Home and Logout go back to depth 2, and only
        /// Logout ends the login.
        /// </summary>
        [Theory]
        [InlineData("StoreEvents", "== WebViewPage: Store Events", 3, null, true)]
        [InlineData("Health", "== HealthLibraryWebview", 3, null, true)]
        [InlineData("Coupons", "== WebViewPage: Eye Exam", 3, "[open] https://www.torvania.example.com/coupons", true)]
        [InlineData("Grocery", "== WebViewPage: Eye Exam", 3, "[open app] com.torvania.grocery else https://play.example.com/store/apps/details?id=com.torvania.grocery", true)]
        [InlineData("MessageCenter", "== WebViewPage: Eye Exam", 3, "[open] message center", true)]
        [InlineData("Home", "== HomePageA", 2, null, true)]
        [InlineData("Logout", "== HomePageA", 2, null, false)]
        public void StartAProcessActsByItsActionType(string title, string page, int stack, string printed, bool loggedIn)
        {
            Home();
            // From a process page (Eye Exam) with a user logged in.
            app.Run(() => NavController.StartAProcess(ProcessControllerFactory.GetProcess("EyeExam")));
            app.Do("screen");
            app.Run(() =>
            {
                AccountController.UserInfo = new UserAccount { idUserToken = Guid.NewGuid() };
                NavController.StartAProcess(ProcessControllerFactory.GetProcess(title));
            });
            string screen = app.Do("screen");

            // Printed open lines may come before the page header, so the header is matched from
            // the first "== ".
            Assert.StartsWith(page, screen.Substring(screen.IndexOf("== ")));
            Assert.Equal(stack, app.Run(() => NavController.Navigation.NavigationStack.Count));
            if (printed == null)
                Assert.DoesNotContain("[open", screen);
            else
                Assert.Contains(printed, screen);
            Assert.Equal(loggedIn, app.Run(() => AccountController.IsLoggedIn));
            Home();
        }
    }
}

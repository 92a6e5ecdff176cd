/*
 * Keeps one table of app processes and one map of controllers by name, and Init rebuilds both.
 * Brand settings then change the table in place. AddCustomProcesses appends entries and
 * OverrideProcess swaps whole entries by Title. SetOverrideURLs and SetOpenAppURLs write into
 * existing entries, and the Set...Groups methods choose which groups show and in what order.
 * GetHomePageProcesses and GetSideMenuProcesses read the table through Shown, which filters by
 * group and feature switch and then sorts by group. A caller looks up a process's Controller name
 * with GetProcessController and asks that controller for the next page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Holds the app's processes (the home tiles and side-menu rows) and the controllers that
    /// start them, by name. Init builds the built-in table before the brand is loaded; the
    /// brand's metadata then adds, overrides, regroups and reorders it (HomeController.ImportSettings).
    /// </summary>
    public static class ProcessControllerFactory
    {
        /// <summary>
        /// Searched in list order, so when titles repeat, GetProcess and Change always find the
        /// first entry; built-in entries come before any appended custom ones.
        /// </summary>
        static List<AppProcess> Processes = new List<AppProcess>();
        /// <summary>
        /// One shared controller instance per name; several processes may name the same controller,
        /// as the three web-page processes share WebViewController.
        /// </summary>
        static Dictionary<string, IAppProcessController> Controllers = new Dictionary<string, IAppProcessController>();
        /// <summary>
        /// Group names in display order: a process shows on the home page only if its HomeGroup is
        /// one of these, and the group's position decides its place.
        /// </summary>
        static string[] HomePageGroups = { "Pharmacy", "Store", "Shop", "Health" };
        /// <summary>
        /// The same rule for the side menu, using DrawerGroup; Home and the account rows appear
        /// here because Main and Account are listed.
        /// </summary>
        static string[] SideMenuGroups = { "Main", "Pharmacy", "Store", "Shop", "Health", "Account" };

        /// <summary>
        /// The built-in processes that the feature mask can turn off; custom processes are
        /// always shown.
        /// </summary>
        static readonly Dictionary<string, Func<bool>> FeatureSwitches = new Dictionary<string, Func<bool>>
        {
            { "Transfer", () => Features.IsEnableRxTransfer || Features.IsEnableInternalTransfers },
            { "Grocery", () => Features.IsEnableGrocery },
            { "WeeklyFlyer", () => Features.IsEnableOffers },
            { "TenFor10", () => Features.IsEnableOffers },
            { "OrderContacts", () => Features.IsEnableHomeDelivery },
            { "MessageCenter", () => Features.IsEnableUrbanAirship },
        };

        /// <summary>
        /// The titles of HomePageA's tiles in the order the brand wants them, or null.
        /// </summary>
        public static List<string> CustomMenuAOrder { get; private set; }

        /// <summary>
        /// Replaces both tables with new objects, so calling it again drops every custom process,
        /// override, URL and open-app entry made since; brand settings must be applied after it.
        /// </summary>
        public static void Init()
        {
            Processes = new List<AppProcess>
            {
                Process("Home", null, "Main", Images.Menu_Home, ProcessActionType.GoHome, "HomeController"),
                Process("Refill", "Pharmacy", "Pharmacy", Images.Menu_Refill, ProcessActionType.Page, "RefillController"),
                Process("Transfer", "Pharmacy", "Pharmacy", Images.Menu_TransferRx, ProcessActionType.Page, "TransferController"),
                Process("Patient", "Pharmacy", "Pharmacy", Images.Menu_SeeAllRx, ProcessActionType.Page, "AccountController"),
                Process("MessageCenter", "Pharmacy", "Account", Images.Menu_MessageCenter, ProcessActionType.MessageCenter, null),
                Process("StoreLocator", "Store", "Store", Images.Menu_Locator, ProcessActionType.Page, "StoreLocatorController"),
                Process("WeeklyFlyer", "Shop", "Shop", Images.Icon_WeeklyFlyer, ProcessActionType.Page, "WeeklyFlyerController"),
                Process("TenFor10", "Shop", "Shop", Images.Icon_Tenfor10, ProcessActionType.Page, "WebViewController"),
                Process("Grocery", "Shop", "Shop", Images.Menu_Grocery, ProcessActionType.OpenApp, null),
                Process("Health", "Health", "Health", Images.Menu_Health, ProcessActionType.Page, "HealthController"),
                Process("EyeExam", "Health", "Health", Images.Icon_EyeExam, ProcessActionType.Page, "WebViewController"),
                Process("OrderContacts", "Health", "Health", Images.Icon_Contacts, ProcessActionType.Page, "WebViewController"),
                Process("Settings", null, "Account", Images.Menu_Settings, ProcessActionType.Page, "SettingsController"),
                Process("ChangePassword", null, "Account", Images.Menu_Password, ProcessActionType.Page, "ChangePasswordController"),
                Process("ResetPassword", null, "Account", Images.Menu_Password, ProcessActionType.Page, "ResetPasswordController"),
                Process("Logout", null, "Account", Images.Menu_PatientProfile, ProcessActionType.Logout, "LogoutController"),
            };

            Controllers = new Dictionary<string, IAppProcessController>
            {
                { "HomeController", new HomeController() },
                { "RefillController", new RefillController() },
                { "TransferController", new TransferController() },
                { "StoreLocatorController", new StoreLocatorController() },
                { "AccountController", new AccountController() },
                { "LogoutController", new LogoutController() },
                { "SettingsController", new PageController(async process => await AccountController.Validate(true)) },
                { "ChangePasswordController", new PageController(async process => AccountController.ShowSynoLinChangePassword()) },
                { "ResetPasswordController", new PageController(async process => AccountController.ShowPasswordReset()) },
                { "HealthController", new PageController(async process => new HealthLibraryWebview()) },
                { "WeeklyFlyerController", new PageController(async process => new WeeklyFlyerWebview()) },
                { "WebViewController", new PageController(async process => new WebViewPage(Label(process), URL(process))) },
            };
        }

        static AppProcess Process(string title, string homeGroup, string drawerGroup, string image, ProcessActionType actionType, string controller)
        {
            return new AppProcess { Title = title, HomeGroup = homeGroup, DrawerGroup = drawerGroup, ImageSource = image, ActionType = actionType, Controller = controller };
        }

        public static AppProcess GetProcess(string title)
        {
            // Null when no process has that title.
            return Processes.FirstOrDefault(p => p.Title == title);
        }

        /// <summary>
        /// Null when no controller has that name.
        /// </summary>
        public static IAppProcessController GetProcessController(string controllerName)
        {
            // The null check comes first because Dictionary.TryGetValue throws on a null key;
            // MessageCenter and Grocery have no controller name, so they get null here.
            if (controllerName != null && Controllers.TryGetValue(controllerName, out IAppProcessController controller))
                return controller;
            return null;
        }

        public static void AddCustomProcesses(AppProcess[] processes)
        {
            // Appends after the built-ins, so a custom process that shares a built-in title is
            // hidden from GetProcess and Change by the earlier entry.
            Processes.AddRange(processes);
        }

        /// <summary>
        /// Each given process replaces the process with the same Title.
        /// </summary>
        public static void OverrideProcess(AppProcess[] processes)
        {
            // A process with no matching Title is ignored. The old object is dropped whole, so a
            // URL or Data set on it earlier is lost; apply overrides before SetOverrideURLs and
            // SetOpenAppURLs.
            foreach (var process in processes)
                Change(process.Title, old => process);
        }

        public static void SetHomePageGroups(string[] groups)
        {
            // The caller's array is kept as is, not copied. It must not be null, because Shown
            // passes it to Array.IndexOf, which throws on a null array.
            HomePageGroups = groups;
        }

        public static void SetSideMenuGroups(string[] groups)
        {
            SideMenuGroups = groups;
        }

        public static void SetOverrideURLs(OverrideURL[] urls)
        {
            // Writes URL into the existing object, so anything holding that AppProcess sees it; an
            // unknown ProcessKey is skipped.
            foreach (var url in urls)
                Change(url.ProcessKey, process => { process.URL = url.URL; return process; });
        }

        /// <summary>
        /// The process whose Title is the entry's ProcessKey opens that app (NavController
        /// reads it from the process's Data).
        /// </summary>
        public static void SetOpenAppURLs(OpenAppURL[] urls)
        {
            foreach (var url in urls)
                Change(url.ProcessKey, process => { process.Data = url; return process; });
        }

        public static void SetMenuAOrder(string[] titles)
        {
            // Copies the titles into a new list; a null array makes the List constructor throw.
            CustomMenuAOrder = new List<string>(titles);
        }

        static void Change(string title, Func<AppProcess, AppProcess> change)
        {
            int index = Processes.FindIndex(p => p.Title == title);
            // No match leaves the list unchanged, with no error.
            if (index >= 0)
                Processes[index] = change(Processes[index]);
        }

        /// <summary>
        /// The processes of the home page's groups, in the order of those groups.
        /// </summary>
        public static List<AppProcess> GetHomePageProcesses()
        {
            return Shown(HomePageGroups, p => p.HomeGroup);
        }

        /// <summary>
        /// The processes of the side menu's groups, in the order of those groups.
        /// </summary>
        public static List<AppProcess> GetSideMenuProcesses()
        {
            return Shown(SideMenuGroups, p => p.DrawerGroup);
        }

        static List<AppProcess> Shown(string[] groups, Func<AppProcess, string> group)
        {
            // Feature switches are called on every request, so a change to Features shows on the
            // next call; a title with no switch always passes.
            var list = Processes.Where(p => Array.IndexOf(groups, group(p)) >= 0)
                .Where(p => !FeatureSwitches.TryGetValue(p.Title, out Func<bool> isEnabled) || isEnabled());
            // OrderBy is stable, so processes in the same group keep their table order. With the
            // default home groups the order is Refill, Transfer, Patient, MessageCenter (Pharmacy,
            // 0), then StoreLocator (1), then WeeklyFlyer, TenFor10, Grocery (2), then Health,
            // EyeExam, OrderContacts (3). Home and Settings have a null HomeGroup and drop out.
            return list.OrderBy(p => Array.IndexOf(groups, group(p))).ToList();
        }

        static string Label(AppProcess process)
        {
            // For a process titled EyeExam with no CustomLabel, the key looked up is
            // SideMenu_EyeExam.
            return !string.IsNullOrEmpty(process.CustomLabel) ? process.CustomLabel : AppResources.Get("SideMenu_" + process.Title);
        }

        /// <summary>
        /// A web page's URL: the process's own, else the brand's custom URL for that process.
        /// </summary>
        static string URL(AppProcess process)
        {
            if (!string.IsNullOrEmpty(process.URL))
                return process.URL;
            // A missing CompanyInfo gives null for all three titles through the null-conditional
            // reads.
            var info = HomeController.CompanyInfo;
            switch (process.Title)
            {
                case "TenFor10": return info?.customURL01;
                case "EyeExam": return info?.customURL02;
                case "OrderContacts": return info?.customURL03;
                default: return null;
            }
        }

        /// <summary>
        /// The controller of a process whose first page no other controller returns.
        /// </summary>
        class PageController : IAppProcessController
        {
            /// <summary>
            /// Called anew on each GetNextPage, so every visit builds a fresh page from the process
            /// passed in.
            /// </summary>
            readonly Func<AppProcess, Task<Page>> FirstPage;

            public PageController(Func<AppProcess, Task<Page>> firstPage)
            {
                FirstPage = firstPage;
            }

            public Task<Page> GetNextPage(AppProcess process)
            {
                return FirstPage(process);
            }
        }
    }
}

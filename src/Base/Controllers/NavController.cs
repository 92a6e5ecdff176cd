/*
 * Holds one static INavigation and performs all page moves through it, treating stack index 1 as
 * the home page and a count of 2 as being at home. Initialize must run first: it sets up the
 * factory, AppConfigs and Features, then stores the navigation and pushes the Home process page
 * over the root. StartAProcess routes a menu process by action type to a page push, a URL or app
 * launch, logout or the message center, and trims the stack to three pages after a push. The page
 * moves run on the UI thread through ThreadsControl and most end in TrackNavigationEvent, while
 * _CurrentProcess records the process last started.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Views.Home;
using Xamarin.Forms;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using TorvaNia.Configs;

namespace TorvaNia.Base.Controllers
{
    public class NavController
    {
        public static INavigation Navigation;
        /// <summary>
        /// Returns the top of the stack, or null before Initialize has stored the navigation.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                if (Navigation == null)
                    return null;
                var list = Navigation.NavigationStack;

                return list[list.Count - 1];
            }
        }

        /// <summary>
        /// A count of 2 means the root page plus the home page that Initialize pushes.
        /// </summary>
        public static bool IsAtHome
        {
            get
            {
                if (Navigation == null)
                    return false;

                var list = Navigation.NavigationStack;

                return list.Count == 2;
            }
        }

        /// <summary>
        /// Written only by Initialize, GoHome and a successful GetProcessFirstPage; read-only
        /// outside this class.
        /// </summary>
        static AppProcess _CurrentProcess;
        public static AppProcess CurrentProcess
        {
            get { return _CurrentProcess; }
        }

        /// <summary>
        /// Being async void, this cannot be awaited and returns at its first await. Navigation
        /// stays null until the UI-thread block runs, so until then CurrentPage returns null and
        /// IsAtHome returns false.
        /// </summary>
        public static async void Initialize(INavigation navigation)
        {
            Console.WriteLine("##Begin Init##");
            ProcessControllerFactory.Init();
            await AppConfigs.Initialize();
            await Features.Initialize();
            Console.WriteLine("##Post Init##");

            await ThreadsControl.EnsureUIThreadAsync(async ()=>
            {
                Navigation = navigation;
                var homeProcess = ProcessControllerFactory.GetProcess("Home");
                var controller = ProcessControllerFactory.GetProcessController(homeProcess.Controller);
                var page = await controller.GetNextPage(homeProcess);

                // Both calls are started together without animation: the pop clears the stack back
                // to the root and the push adds the home page, giving the count of 2 that IsAtHome
                // and GoHome rely on.
                await Task.WhenAll(new Task[] {
                Navigation.PopToRootAsync(false),
                Navigation.PushAsync(page, false)
                    });

                _CurrentProcess = homeProcess;

                Console.WriteLine("##End Init##");
            });
        }

        /// <summary>
        /// Clears the stored "currentSelectedStore" property before returning to the home page.
        /// Being async void, callers cannot wait for the pops to finish.
        /// </summary>
        public static async void GoHome()
        {
            Application.Current.Properties.Remove("currentSelectedStore");

            await ThreadsControl.EnsureUIThreadAsync(async ()=>
            {
                App.UpdateStatusBar(true);

                _CurrentProcess = ProcessControllerFactory.GetProcess("Home");

                //New to home - Reset containing pages so they won't have an open AlertDialog with modal
                try
                {
                    // Index 1 is the home page pushed by Initialize. A failed cast or lookup is
                    // logged, and popping still goes on.
                    var presentPages = Navigation.NavigationStack;
                    var homePage = (IHomePage)presentPages[1];
                    homePage.CleanUp();
                }
                catch (Exception e)
                {
                    Analytics.LogException(e);
                }

                // Pops one page at a time with the default animation until only the root and home
                // pages remain; for example, a stack of 5 takes three pops.
                while(Navigation.NavigationStack.Count > 2)
                {
                    await Navigation.PopAsync();
                }

                NavController.TrackNavigationEvent();
            });
        }

        public static async Task StartAProcess(AppProcess process)
        {													 
            await ThreadsControl.EnsureUIThreadAsync(async ()=>
            {
                switch (process.ActionType)
                {
                    case ProcessActionType.GoHome:
                        // GoHome is async void and not awaited, so the tracking call below can run
                        // before GoHome's pops finish; GoHome tracks again when it is done.
                        GoHome();
                        NavController.TrackNavigationEvent();
                        break;
                    case ProcessActionType.Page:
                        var newPage = await GetProcessFirstPage(process);
                        // A null page means the controller was missing or returned nothing.
                        // GetProcessFirstPage has already logged this, so the push is skipped.
                        if (newPage == null) return;
                        App.UpdateStatusBar(false);
                        await Navigation.PushAsync(newPage, true);
                        // Removes the page just below the new top until three remain: root, home
                        // and the new page. Example: root, home, A, B plus a pushed C gives 5; B
                        // and then A are removed, leaving root, home, C.
                        while (Navigation.NavigationStack.Count > 3)
                        {
                            var pageToRemove = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                            Navigation.RemovePage(pageToRemove);
                        }
                        NavController.TrackNavigationEvent();
                        break;
                    case ProcessActionType.URL:
                        NavController.OpenURL(process.URL);
                        break;
                    case ProcessActionType.OpenApp:
                        // Nothing happens unless Data holds an OpenAppURL. Every platform other
                        // than iOS uses the Android values.
                        if (process.Data is OpenAppURL openAppData)
                        {
                            // Each platform opens its own app key and store page.
                            if (Device.RuntimePlatform == Device.iOS)
                                await NavController.OpenApp(openAppData.IOSAppKey, openAppData.IOSStoreURL);
                            else
                                await NavController.OpenApp(openAppData.AndroidAppKey, openAppData.AndroidStoreURL);
                        }
                        break;
                    case ProcessActionType.Logout:
                        // Clears the signed-in user, then returns to the home page.
                        AccountController.ClearUser(false);
                        GoHome();
                        break;
                    case ProcessActionType.MessageCenter:
                        NavController.OpenMessageCenter();
                        break;
                    default:
                        // Unknown action types are only logged, under their enum name, and no
                        // navigation takes place.
                        var message = Enum.GetName(typeof(ProcessActionType), process.ActionType);
                        Analytics.LogException(new Exception("unhandled home menu item action type: " + message));
                        break;
                }
            });
        }

        /// <summary>
        /// A missing controller and a null page both log the same "not found" exception and return
        /// null. _CurrentProcess changes only when a page is actually returned.
        /// </summary>
        public static async Task<Page> GetProcessFirstPage(AppProcess process)
        {
            Page returnPage = null;
            var processController = ProcessControllerFactory.GetProcessController(process.Controller);
            if (processController != null)
            {
                returnPage = await processController.GetNextPage(process);
            }
            if (returnPage == null)
            {
                Exception unhandledProcessException = new Exception("Controller for type " + process.Controller + " not found!");
                Analytics.LogException(unhandledProcessException);
                return null;
            }

            _CurrentProcess = process; //If Page or Tab has been returned, then the process has been started
            return returnPage;
        }

        /// <summary>
        /// Returns false instead of throwing: an empty URL, an unparsable URI or a failure while
        /// opening is logged, and the event is tracked only after OpenUri returns.
        /// </summary>
        public static bool OpenURL(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                    throw new Exception("URL for Device.OpenUri is empty");
                Device.OpenUri(new System.Uri(url));
                
                Analytics.TrackEvent("OpenURL", new Dictionary<string, object>() {
                    { "Url", url }
                });

                return true;
            }
            catch(Exception e)
            {
                Analytics.LogException(e);
                return false;
            }
        }	  

        public static void OpenMessageCenter()
        {
            try
            {
                // DependencyService.Get returns null when no implementation is registered, which
                // produces the NullReferenceException caught below. Other exception types are not
                // caught here.
                var messageCenter = DependencyService.Get<IMessageCenter>();
                messageCenter.OpenMessageCenter();
            }
            catch(NullReferenceException e)
            {
                Console.WriteLine("Could not find IMessageCenter dependency service.");
                Analytics.LogException(e);
            }
        }

        /// <summary>
        /// Returns the launcher's result, and tracks the event only when that result is true. Any
        /// exception, including one from a missing IUtils service, is logged and gives false.
        /// </summary>
        public static async Task<bool> OpenApp(string appURL, string storeURL)
        {
            try
            {
                var utils = DependencyService.Get<IUtils>();
                var result = await utils.LaunchAppOrStore(appURL, storeURL);

                if (result)
                {
                    Analytics.TrackEvent("OpenApp", new Dictionary<string, object>() {
                        { "AppURL", appURL },
                        { "StoreURL", storeURL }
                    });
                }

                return result;
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Replaces the top popCount pages with newPage. With animation, the pages to remove are
        /// taken from the top: a count of 5 with popCount 2 takes indices 3 and 4. The new page is
        /// pushed before they are removed. Without animation, the new page is inserted below the
        /// lowest of those pages and then popCount pops uncover it.
        /// </summary>
        public static async void SwitchPage(Page newPage, bool isOpenAnimation = true, int popCount = 1)
        {
            await ThreadsControl.EnsureUIThreadAsync(async ()=>
            {
                App.UpdateStatusBar(false);

                if (isOpenAnimation)
                {
                    var removedPages = new List<Page>();
                    while (popCount > 0)
                    {
                        var removingPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - popCount];
                        removedPages.Add(removingPage);
                        popCount--;
                    }
                    await Navigation.PushAsync(newPage, true);
                    foreach (var removedPage in removedPages)
                    {
                        Navigation.RemovePage(removedPage);
                    }
                    //I tried to insert after the page stack originally but it left
                    //the bottom of the screen empty like a small tab bar had been removed
                }
                else
                {
                    var topNavPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - popCount];
                    Navigation.InsertPageBefore(newPage, topNavPage);
                    //Explicit pop count because popToRootAsync doesn't play good with iosStoreLocator
                    //By not using popToRootAsync, we're fixing the status bar appearance
                    for (int i = 0; i < popCount; i++)
                    {
                        await Navigation.PopAsync(true);
                    }
                }
                NavController.TrackNavigationEvent();
            });
        }

        /// <summary>
        /// To track page navigation, you should track that event by calling 
        /// This is done automatically by GoHome and SwitchPage
        /// </summary>
        public static void TrackNavigationEvent()
        {
            // An empty stack gives index -1, which is reported and skipped rather than indexed.
            int index = Navigation.NavigationStack.Count - 1;

            if(index < 0)
            {
                Console.WriteLine("Cannot track Navigation event because NavigationStack count is 0");
                return;
            }

            var page = Navigation.NavigationStack[index];

            Console.WriteLine("Navigation Stack");
            // Writes every page type to the console, from the bottom of the stack to the top.
            foreach (var item in Navigation.NavigationStack)
            {
                Console.WriteLine("\t"+item.GetType().Name);
            }

            var pageType = page.GetType();
            // Reports the top page's short and full type names as the current screen.
            Analytics.SetCurrentScreen(pageType.Name,pageType.FullName);
        }

        /// <summary>
        /// Unlike the Page case in StartAProcess, this does not trim the stack, so repeated pushes
        /// keep deepening it.
        /// </summary>
        public static async void PushPage(Page newPage)
        {
            await ThreadsControl.EnsureUIThreadAsync(async ()=>
            {
                App.UpdateStatusBar(false);
                await Navigation.PushAsync(newPage, true);
                NavController.TrackNavigationEvent();
            });
        }

        public static async void PopPage()
        {
            await ThreadsControl.EnsureUIThreadAsync(async ()=>
            {
                App.UpdateStatusBar(false);
                await Navigation.PopAsync(true);
                NavController.TrackNavigationEvent();
            });
        }

        /// <summary>
        /// Returns false only for URL, OpenApp and MessageCenter actions; every other type,
        /// including GoHome and Logout, returns true.
        /// </summary>
        public static bool IsShowActivityIndicatorProcess(ProcessActionType actionType)
        {
            if (actionType == ProcessActionType.URL || actionType == ProcessActionType.OpenApp || actionType == ProcessActionType.MessageCenter)
                return false;

            return true;
        }
    }
}

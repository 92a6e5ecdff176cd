/*
 * Sets up the Xamarin.Forms application: the constructor records the current managed thread id,
 * loads the XAML, initializes Screen, and then calls Init. Init wraps RootPage in a NavigationPage
 * and hands RootPage's navigation to NavController. The bar text color follows the stack depth
 * through UpdateStatusBar, which runs whenever the navigation page's CurrentPage changes.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace TorvaNia
{
    public partial class App : Application
    {

        private TorvaNia.Base.Views.RootPage RootPage;

        public App()
        {
            System.Console.WriteLine($"##App Ctor##");
            // Registers the constructing thread's id before any other setup runs.
            ThreadsControl.Initialize(System.Environment.CurrentManagedThreadId);
            InitializeComponent();
            Screen.Initialize();
            System.Console.WriteLine($"##App End Ctor##");
            Init();
        }

        public void Init()
        {
            System.Console.WriteLine($"##App Init##");

            RootPage = new TorvaNia.Base.Views.RootPage();
            

            var nav = new NavigationPage(RootPage);
            nav.BarTextColor = (Color)Application.Current.Resources["StatusBarHomeTextColor"];
            // Pushes and pops raise CurrentPage changes, so the bar color is recomputed after
            // every navigation.
            nav.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CurrentPage")
                {

                    UpdateStatusBar();

                }
            };
            MainPage = nav;
            TorvaNia.Base.FontSize.FontSize.Set(0);
            System.Console.WriteLine($"##App Nav Init##");
            // UpdateStatusBar reads NavController.Navigation, so this must run before any page is
            // pushed.
            NavController.Initialize(RootPage.Navigation);

        }
        
        /// <summary>
        /// For example, a stack of two pages (the root plus one pushed page) gets the home color,
        /// while depths of one or three get the normal color unless goingHome is set.
        /// </summary>
        public static void UpdateStatusBar(bool goingHome = false)
        {
            int stackDepth = TorvaNia.Base.Controllers.NavController.Navigation.NavigationStack.Count;
            
            NavigationPage nav = Application.Current.MainPage as NavigationPage;
            if (stackDepth == 2 || goingHome)
            {
                nav.BarTextColor = (Color)Application.Current.Resources["StatusBarHomeTextColor"];
            }
            else
            {
                nav.BarTextColor = (Color)Application.Current.Resources["StatusBarTextColor"];
            }
        }

        /// <summary>
        /// Each lifecycle callback writes to the console and sends a matching Analytics entry.
        /// </summary>
        protected override void OnStart()
        {
            System.Console.WriteLine("Application Start");
            Analytics.LogInfo("Application_Start", "Starting Application");
        }

        protected override void OnSleep()
        {
            System.Console.WriteLine("Application Sleep");
            Analytics.LogInfo("Application_Sleep", "Sleeping Application");
        }

        protected override void OnResume()
        {
            System.Console.WriteLine("Application Resume");
            Analytics.LogInfo("Application_Resume", "Resuming Application");
        }
        
    }
}

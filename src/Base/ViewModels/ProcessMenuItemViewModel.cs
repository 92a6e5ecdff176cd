/*
 * Builds the bindable state of one menu entry for an AppProcess: icon, localized label, active-tab
 * styling and whether the item shows. The constructor maps the home page style to a code. Init
 * then maps the side-menu style to a code, resolves the label, applies styles through
 * UpdateActiveSideMenuTab, and decides visibility from login state and config. Style resources are
 * looked up by names built from the side-menu code, so each code needs matching resource entries.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Controllers;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using TorvaNia.Base.Services;
using TorvaNia.Configs;



namespace TorvaNia.Base.ViewModels
{
    public class ProcessMenuItemViewModel : Bindable
    {



        /// <summary>
        /// Held as a struct copy taken at construction, so later changes to the caller's AppProcess
        /// are not seen.
        /// </summary>
        private AppProcess Process { get; set; }



        public bool IsActive
        {
            get => Get<bool>();

            set => Set(value);
        }

        public float Height
        {
            get => Get<float>();
            set => Set(value);
        }

        public string ImageSource
        {
            get => Get<string>();
            set => Set(value);
        }

        public string LabelText
        {
            get => Get<string>();
            set => Set(value);
        }


        //Added for Side Menu
        public Style MenuItemIconStyle
        {
            get => Get<Style>();
            set => Set(value);
        }

        public Style MenuItemLabelStyle
        {
            get => Get<Style>();
            set => Set(value);
        }
        // Ended


        // Added for Home Menu

        private string menuStyleCode = "C";
        //Home page style code
        private string MenuStyleCode
        {
            get => menuStyleCode;
            set => menuStyleCode = value;
        }

        /// <summary>
        /// Starts as C, but Init always overwrites it.
        /// </summary>
        private string sideMenuStyleCode = "C";
        //Side menu style code
        private string SideMenuStyleCode
        {
            get => sideMenuStyleCode;
            set => sideMenuStyleCode = value;
        }
        // Ended



        public ProcessMenuItemViewModel(AppProcess process)
        {
            this.Process = process;

            // Added for Home Menu

            switch (HomeController.CurrentHomePageStyle)
            {
                // Unknown home page styles fall back to A, not to the field's initial C.
                case HomePageStyle.StyleA: MenuStyleCode = "A"; break;
                case HomePageStyle.StyleB: MenuStyleCode = "B"; break;
                case HomePageStyle.StyleC: MenuStyleCode = "C"; break;
                default: MenuStyleCode = "A"; break;
            }

            // Being public, Init can be run again to recompute label, styles and visibility from
            // the current login state.
            Init();
        }


        public void Init()
        {
            ImageSource = Process.ImageSource;


            // Added for Side Menu
            HomePageStyle sideMenu = HomeController.CurrentSideMenuStyle;
            switch (sideMenu)
            {
                case HomePageStyle.StyleA: SideMenuStyleCode = "A"; break;
                case HomePageStyle.StyleB: SideMenuStyleCode = "B"; break;
                case HomePageStyle.StyleC: SideMenuStyleCode = "C"; break;
                // Like the home style, any unlisted side-menu style maps to A.
                default: SideMenuStyleCode = "A"; break;
            }
            // Ended


            // Check if the label text exists
            string labelText;
            // The Patient entry's label depends on login state. Other entries use CustomLabel when
            // non-empty, otherwise the resource key SideMenu_ plus the title; for example, title
            // Refill looks up SideMenu_Refill.
            if (Process.Title == "Patient")
            {
                labelText = AccountController.IsLoggedIn ? "SideMenu_RxHistoryLoggedIn" : "SideMenu_RxHistoryLoggedOut";
                LabelText = AppResources.Get(labelText);
            }
            else
            {
                LabelText = !string.IsNullOrEmpty(Process.CustomLabel) ? Process.CustomLabel : AppResources.Get("SideMenu_" + Process.Title);
            }


            // Runs after SideMenuStyleCode is set, since the style resource names are built from
            // it.
            UpdateActiveSideMenuTab();

            // Check if the button should be hidden
            // Extra condition to change password for change password flow
            // Extra condition to reset password for reset password flow
            bool isSynoLinLogin = AccountController.IsLoggedIn && AppConfigs.IsSynoLin;
            bool isSydarixLogin = AccountController.IsLoggedIn && !AppConfigs.IsSynoLin;

            // Logout shows only when logged in. ChangePassword shows only when logged in with
            // IsSynoLin, and ResetPassword only when logged in without it.
            if (Process.Title == "Logout" && !AccountController.IsLoggedIn ||
                Process.Title == "ChangePassword" && !isSynoLinLogin ||
                Process.Title == "ResetPassword" && !isSydarixLogin)
            {
                // Hidden items also get height 0, so they take no space in the list.
                IsActive = false;
                Height = 0;
            }
            else
            {
                IsActive = true;
                Height = 45;
            }
        }

        public void UpdateActiveSideMenuTab()
        {
            // Titles are compared as strings, and the Home entry is never highlighted, even when
            // Home is the current process.
            bool isActiveTab = NavController.CurrentProcess.Title == Process.Title && Process.Title != "Home";
           
            if (isActiveTab)
            {
                // With side-menu code B, this reads MenuBSelectedItemImageStyle and
                // MenuBSelectedItemLabelStyle from the application resources.
                MenuItemIconStyle = (Xamarin.Forms.Style)Application.Current.Resources["Menu" + SideMenuStyleCode + "SelectedItemImageStyle"];
                MenuItemLabelStyle = (Xamarin.Forms.Style)Application.Current.Resources["Menu" + SideMenuStyleCode + "SelectedItemLabelStyle"];
                
            }
            else
            {
                MenuItemIconStyle = (Xamarin.Forms.Style)Application.Current.Resources["Menu" + SideMenuStyleCode + "ItemImageStyle"];
                MenuItemLabelStyle = (Xamarin.Forms.Style)Application.Current.Resources["Menu" + SideMenuStyleCode + "ItemLabelStyle"];
                
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}

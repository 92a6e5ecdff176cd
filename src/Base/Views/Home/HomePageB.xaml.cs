/*
 * Builds a home screen that lists menu entries in a single-column grid under a title bar, with a
 * slide-in side menu and shared popups for alerts, dialogs and a rating prompt. The constructor
 * fixes the absolute layout of the title bar and content area. The first OnAppearing then hooks
 * spinner hiding to popup events, fills the menu grid and wires the side menu, in that order.
 * Tapping an entry starts its process through NavController, optionally wrapped by
 * ShowActivityIndicator, which turns thrown exceptions into an alert. The side menu's show and
 * hide events toggle its container's visibility and slide MainContent by the offsets they carry.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using Xamarin.Forms.Internals;

namespace TorvaNia.Base.Views.Home
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePageB : ContentPage, IHomePage
    {
        /// <summary>
        /// Side menu control, assigned only in SetUpSideMenu on first appearance; CleanUp and the
        /// title bar tap handler dereference it, so they depend on that having run.
        /// </summary>
        IMenu SideIMenu;
        /// <summary>
        /// Guards OnAppearing so the grid, handlers and side menu are built once; without it each
        /// return to the page would append another menu grid and subscribe every handler again.
        /// </summary>
        bool Initialized = false;

        public HomePageB()
		{
            Console.WriteLine("##Home Page B Ctor##");
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // Flags of 0 set no proportional flags, so the bounds are absolute units; with a
            // screen height of 800 and a top area of 64, the title bar covers y 0 to 64 and the
            // content wrapper starts at 64 with height 736.
            AbsoluteLayout.SetLayoutFlags(titleBarB, 0);
            AbsoluteLayout.SetLayoutBounds(titleBarB, new Rectangle(0, 0, Screen.Width, Screen.TopAreaHeight));
            AbsoluteLayout.SetLayoutFlags(MainContentWrapper, 0);
            AbsoluteLayout.SetLayoutBounds(MainContentWrapper, new Rectangle(0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight));
            Console.WriteLine("##End Home Page B Ctor##");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Initialized)
                return;
            Initialized = true;
            // Subscribing here, behind the Initialized guard, keeps a single pair of popup
            // handlers for the page's lifetime.
            SetupActivityIndicator();

            LoadPage();
            SetUpSideMenu();
        }

        public void LoadPage()
        {
            ActivitySpinner.IsVisible = true;
            var menuLayout = GenerateMenuGrid();
            MainContent.Children.Add(menuLayout);
            ActivitySpinner.IsVisible = false;
        }

        public Grid GenerateMenuGrid()
        {
            // Each returned item becomes one row; rows are created implicitly from the row index
            // passed to Children.Add, since no RowDefinitions are declared.
            var items = HomeController.GetHomeMenuItems();
            // This background shows through the 1-unit RowSpacing and draws the separator lines,
            // because each item row paints its own background over the rest.
            Grid grid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["HomeBSeparatorColor"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 1,
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var index = 0;
            var firstItem = true;
            foreach (var item in items)
            {
                grid.Children.Add(GetMenuItemView(item, firstItem), 0, index);
                firstItem = false;
                index++;
            }
            return grid;
        }

        public View GetMenuItemView(AppProcess item, bool firstItem = false)
        {
            Grid grid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["HomeBItemBackgroundColor"]
            };
            // A top margin of 1 exposes the separator color above the first row too, so the list
            // opens with a line like the gaps between rows.
            if (firstItem == true)
                grid.Margin = new Thickness(0, 1, 0, 0);

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75, GridUnitType.Absolute) });

            // A non-empty CustomLabel wins; otherwise the text comes from a resource key, so a
            // Title of "Refill" looks up "HomeMenu_Refill".
            var label = !string.IsNullOrEmpty(item.CustomLabel)? item.CustomLabel : AppResources.Get("HomeMenu_" + item.Title);

            // The resolved label text, not an item field, picks the green icon and the green
            // style: only a label exactly equal to "Quick Refill" gets them.
            var image = new Image { Source = label == "Quick Refill" ? Images.Menu_Refill_Green : item.ImageSource, VerticalOptions = LayoutOptions.Center};
            image.HeightRequest = 30;
            grid.Children.Add(image, 0, 0);

            var titleLbl = new Label { Text = label, VerticalOptions = LayoutOptions.Center };
            titleLbl.Style = label == "Quick Refill" ? (Style)Application.Current.Resources["HomeBItemLabelStyleGreen"] : (Style)Application.Current.Resources["HomeBItemLabelStyle"];
            grid.Children.Add(titleLbl, 1, 0);

            var gesture = new TapGestureRecognizer();
            // The handler captures this item, so each row starts its own process when tapped.
            gesture.Tapped += async (object s, EventArgs e) => await ItemClicked(item);

            //a11y
            grid.SetValue(AutomationProperties.NameProperty, label);
            // The same text serves as accessible name and help text, and marking the grid as
            // accessible lets screen readers treat the whole row as one element.
            grid.SetValue(AutomationProperties.HelpTextProperty, label);
            grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            grid.GestureRecognizers.Add(gesture);
            return grid;
        }

        /// <summary>
        /// Returning true consumes the back button, so this page cannot be left by pressing back.
        /// </summary>
        protected sealed override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Hides the side menu, passing whether navigation is at home, then refreshes its login
        /// display; SideIMenu is set only by SetUpSideMenu, so this must run after first
        /// appearance.
        /// </summary>
        public async void CleanUp()
        {
            ActivitySpinner.IsVisible = false;
            await SideIMenu.HideMenu(NavController.IsAtHome);
            SideIMenu.UpdateLoggedInStatus();
        }

        public async Task ItemClicked(AppProcess item)
        {
            Console.WriteLine("HomePage item clicked: " + item.Title);
            Analytics.LogInfo("HomePage_Clicked", string.Format("Home Page menu {0} clicked", item.Title));
            // NavController decides per ActionType whether a spinner is shown; only then does the
            // process run inside ShowActivityIndicator, which also turns its exceptions into an
            // alert.
            if (NavController.IsShowActivityIndicatorProcess(item.ActionType))
            {
                await ShowActivityIndicator(async () => await NavController.StartAProcess(item));
            }
            else
            {
                await NavController.StartAProcess(item);
            }
        }

        public void SetUpSideMenu()
        {
            SideIMenu = HomeController.GetSideMenu();
            // Visibility brackets the animation: the container appears when a show begins and
            // disappears only after a hide finishes, so the menu stays visible while it slides
            // out.
            SideIMenu.FinishedHide += (object sender, AnimateMenuEventArgs e) =>
            {
                SideMenu.IsVisible = false;
            };
            SideIMenu.BeginShow += (object sender, AnimateMenuEventArgs e) =>
            {
                SideMenu.IsVisible = true;
            };
            // TransitionMenu handles both begin events, so MainContent moves in step with the menu
            // in either direction.
            SideIMenu.BeginShow += TransitionMenu;
            SideIMenu.BeginHide += TransitionMenu;
            SideMenu.Content = (ContentView)SideIMenu;

            var gesture = new TapGestureRecognizer();
            gesture.Tapped += async (object s, EventArgs e) =>
            {
                // Taps are ignored while the menu reports itself busy, so a tap mid-animation
                // cannot start a competing show or hide; the container's visibility serves as the
                // open or closed state.
                if (SideIMenu.GetIsBusy())
                    return;
                if (SideMenu.IsVisible == true)
                    await SideIMenu.HideMenu(true);
                else
                    await SideIMenu.ShowMenu();
        };

			// The same recognizer is attached to the right area and to its parent, so a tap
			// anywhere in the parent's bounds toggles the menu.
			titleBarB.TitleBarRightArea.GestureRecognizers.Add(gesture);

			//a11y
			var parent = (View)titleBarB.TitleBarRightArea.Parent;
			parent.GestureRecognizers.Add(gesture);
			parent.SetValue(AutomationProperties.NameProperty, "menu list button");
			parent.SetValue(AutomationProperties.HelpTextProperty, "menu list button");
			parent.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
		}

        async void TransitionMenu(object sender, AnimateMenuEventArgs args)
        {
            // With animation, MainContent jumps to the start offset and then eases to the target
            // over Duration milliseconds, so FromX 0 and ToX 250 slide the content 250 units
            // right; without it, the content snaps straight to the target.
            if (args.Animate)
            {
                MainContent.TranslationX = args.FromX;
                MainContent.TranslationY = args.FromY;
                await MainContent.TranslateTo(args.ToX, args.ToY, args.Duration, Easing.SinInOut);
            }
            else
            {
                MainContent.TranslationX = args.ToX;
                MainContent.TranslationY = args.ToY;
            }
        }

        void SetupActivityIndicator()
        {
            AlertPopup.AlertShowed += (source, args) => hideActivityIndicator();
            DialogPopup.DialogShowed += (source, args) => hideActivityIndicator();
        }

        void showActivityIndicator()
        {
            // Both helpers go through EnsureUIThread so they can be called from popup events or
            // background work.
            ThreadsControl.EnsureUIThread(() => ActivitySpinner.IsVisible = true);
        }

        void hideActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() => ActivitySpinner.IsVisible = false);
        }

        /// <summary>
        /// When off the main thread, the wrapped work is run through InvokeOnMainThreadAsync, so
        /// the spinner and any alert are driven from the UI thread and callers can still await
        /// completion.
        /// </summary>
        public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            if (ThreadsControl.IsOnMainThread)
            {
                await showActivityIndicator(a);
            }
            else
            {
                // Off the main thread, the work is posted and awaited. The returned task completes
                // after the action has run.
                await Device.InvokeOnMainThreadAsync(async () => await showActivityIndicator(a));
            }
        }

        async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            try
            {
                // A UserException supplies its own title and message, while any other exception is
                // mapped by TranslateException; in both cases the spinner is hidden before the
                // alert is requested.
                showActivityIndicator();
                await a();
            }
            catch (UserException e)
            {
                Analytics.LogException(e);
                hideActivityIndicator();
                // A title passed by the caller takes precedence over the one carried by the
                // exception.
                alertTitle = alertTitle ?? e.Title;
                await ShowAlert(alertTitle, e.Message);
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                hideActivityIndicator();
                UserException.TranslateException(e, out string title, out string message);
                alertTitle = alertTitle ?? title;
                await ShowAlert(alertTitle, message);
            }
        }

        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null)
        {
            // Reset clears the popup's previous content before the new message label is set on the
            // UI thread; the method then returns whatever GetAnswer yields.
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                var label = new Label();
                label.Text = message;
                label.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                label.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.Set(title, label, yesBtnTitle, noBtnTitle);
            });
            var res = await DialogPopup.GetAnswer();
            return res;
        }

        /// <summary>
        /// Same sequence as the text overload, but the caller's view is shown as the message
        /// unchanged.
        /// </summary>
        public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            });
            var res = await DialogPopup.GetAnswer();
            return res;
        }

        /// <summary>
        /// Same as the text dialog, with the image source passed through to SetWithIcon.
        /// </summary>
        public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                var label = new Label();
                label.Text = message;
                label.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                label.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.SetWithIcon(title, label, imageSource, yesBtnTitle, noBtnTitle);
            });
            var res = await DialogPopup.GetAnswer();
            return res;
        }

        /// <summary>
        /// Unlike the yes or no dialogs, this popup answers with an int.
        /// </summary>
        public async Task<int> ShowAppRateDialog()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                RateAppPopup.Set();
            });
            var res = await RateAppPopup.GetAnswer();
            return res;
        }

        /// <summary>
        /// The caller resumes only once WaitAnswer completes; Reset runs first so content from an
        /// earlier alert is cleared.
        /// </summary>
        public async Task ShowAlert(string title, string message, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                var label = new Label();
                label.Text = message;
                label.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                label.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.Set(title, label, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                var label = new Label();
                label.Text = message;
                label.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                label.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.SetWithIcon(title, label, imageSource, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// Same as the text alert, but the caller's view is shown as the message unchanged.
        /// </summary>
        public async Task ShowAlert(string title, View messageView, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                AlertPopup.Set(title, messageView, okBtnTitle);

            });
            await AlertPopup.WaitAnswer();
        }
    }
}

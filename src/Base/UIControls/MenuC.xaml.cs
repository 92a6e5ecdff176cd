/*
 * Builds a slide-in side menu and drives it. The constructor sizes the Menu panel, fills it with a
 * banner and item rows from HomeController.GetSideMenuItems, and makes a tap on the overlay hide
 * the menu. ShowMenu and HideMenu slide the panel along TranslationX between Screen.Width (off the
 * right edge) and Screen.Width - MenuWidth. A one-slot semaphore keeps them from overlapping, and
 * they raise Begin/Finished events so listeners can animate with them. While they run, IsBusy
 * makes tap handlers ignore input. Item taps start a process through NavController, optionally
 * under the activity spinner, which turns any exception into an alert shown through AlertPopup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TorvaNia.Base;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// Describes a slide for listeners of BeginShow and BeginHide; the Finished events pass null
    /// instead of an instance.
    /// </summary>
    public class AnimateMenuEventArgs : EventArgs
    {
        public bool Animate { get; set; }
        public uint Duration { get; set; }
        public double FromX { get; set; }
        public double FromY { get; set; }
        public double ToX { get; set; }
        public double ToY { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuC : ContentView, IMenu
    {
        /// <summary>
        /// Both are set once in the constructor and read by the slide animations and event
        /// arguments.
        /// </summary>
        public double MenuHeight;
        public double MenuWidth;
        public event EventHandler<AnimateMenuEventArgs> BeginHide;
        public event EventHandler<AnimateMenuEventArgs> FinishedHide;
        public event EventHandler<AnimateMenuEventArgs> BeginShow;
        public event EventHandler<AnimateMenuEventArgs> FinishedShow;
        /// <summary>
        /// Animation length in milliseconds, passed to TranslateTo and reported in the event
        /// arguments.
        /// </summary>
        public uint AnimateDuration = 400;
        /// <summary>
        /// One slot, held by ShowMenu or HideMenu for their whole animation; a call made while it
        /// is taken returns at once, so it is dropped rather than queued.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Filled by GetMenuItemView as rows are created; each call appends, so building the menu
        /// again would add the rows' view models a second time.
        /// </summary>
        private List<ProcessMenuItemViewModel> ItemViewModels = new List<ProcessMenuItemViewModel>();
        /// <summary>
        /// True only while a show or hide animation runs; the overlay, row tap handlers and
        /// ItemClicked return early while it is set.
        /// </summary>
        bool IsBusy = false;
        StackLayout MenuLayout;

        public MenuC()
        {
            InitializeComponent();
            // With no flags the bounds below are absolute units, not proportions of the parent.
            AbsoluteLayout.SetLayoutFlags(Menu, AbsoluteLayoutFlags.None);
            int top = GetTopBarHeight();
            MenuHeight = Screen.Height - top;
            MenuWidth = 0.7 * Screen.Width;
            // Example: Screen.Width 400, Screen.Height 800, iOS status bar 20 gives a panel at y
            // 20, 280 wide and 780 tall.
            AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0, top, MenuWidth, Screen.Height - top));
            Menu.Content = MenuLayout = GenerateMenu();
            Overlay.Style = (Style)Application.Current.Resources["MenuCOverlayStyle"];
            var tgr = new TapGestureRecognizer();
            // Taps that land while an animation is running are ignored instead of starting a hide.
            tgr.Tapped += async (s, e) =>
            {
                if (IsBusy) { return; }
                await HideMenu();
            };
            Overlay.GestureRecognizers.Add(tgr);
        }

        public async Task ShowMenu()
        {
			// Returns without waiting if another show or hide holds the semaphore.
			if (semaphore.CurrentCount == 0)
			{
				Console.WriteLine("SEMAPHORE EARLY EXIT SHOW SIDE MENU");
				return;
			}
			await semaphore.WaitAsync();
			IsBusy = true;
			// Active-tab highlighting is refreshed before the panel slides in, so it is already
			// correct when the panel becomes visible.
			UpdateActiveSideMenuTab();
			if (BeginShow != null)
			{
				// Tells listeners to shift their content left by the menu width, from 0 to
				// -MenuWidth.
				var animateArgs = new AnimateMenuEventArgs()
				{
					Animate = true,
					Duration = AnimateDuration,
					FromX = 0,
					FromY = 0,
					ToX = -MenuWidth,
					ToY = 0
				};
				BeginShow(this, animateArgs);
			}
            // Resets to the hidden resting position so the slide always starts at the right edge.
            Menu.TranslationX = Screen.Width;

			// Ends at Screen.Width - MenuWidth; with width 400 that is 120, leaving the 280-unit
			// panel visible at the right.
			await Task.WhenAll(
				Menu.TranslateTo(Screen.Width - MenuWidth, 0, AnimateDuration, Easing.SinInOut)
			);
			// Cleared before FinishedShow is raised, so handlers see the menu as idle.
			IsBusy = false;
			if (FinishedShow != null) { FinishedShow(this, null); }
			semaphore.Release();
		}

        /// <summary>
        /// With animate false the panel jumps to the hidden position with no animation; listeners
        /// get the same flag through Animate.
        /// </summary>
        public async Task HideMenu(bool animate = true)
		{
			if (semaphore.CurrentCount == 0)
			{
				Console.WriteLine("SEMAPHORE EARLY EXIT HIDE SIDE MENU");
				return;
			}
			await semaphore.WaitAsync();
			IsBusy = true;
			if (BeginHide != null)
            {
                // Mirrors the show arguments, moving listeners' content from -MenuWidth back to 0.
                var animateArgs = new AnimateMenuEventArgs()
                {
                    Animate = animate,
	                Duration = AnimateDuration,
					FromX = -MenuWidth,
	                FromY = 0,
	                ToX = 0,
	                ToY = 0
                };
    			BeginHide(this, animateArgs);
            }
            // The spinner is hidden whenever the menu closes, even if a process started from it
            // left the spinner showing.
            hideActivityIndicator();

			if (animate)
			{
				await Task.WhenAll(
					Menu.TranslateTo(Screen.Width, 0, AnimateDuration, Easing.SinInOut)
				);
			}
			else
			{
				// Same resting position ShowMenu starts from, so a later show slides in from the
				// edge.
				Menu.TranslationX = Screen.Width;
				Menu.TranslationY = 0;
			}

			IsBusy = false;
            if (FinishedHide != null) { FinishedHide(this, null); }
			semaphore.Release();
		}

		public bool GetIsBusy() { return IsBusy; }

        /// <summary>
        /// The first log runs before the busy check, so a click during an animation is still logged
        /// as SideMenu_Clicked but never as a Menu_item_ event.
        /// </summary>
        public async Task ItemClicked(AppProcess item)
        {
			Console.WriteLine("SideMenu item clicked: "+item.Title);
			Analytics.LogInfo("SideMenu_Clicked", $"Side menu {item.Title} clicked");
            if (IsBusy) { return; }
            Analytics.LogInfo("Menu_item_"+item.Title, "Menu item clicked");
            // NavController decides by the item's ActionType whether the process runs under the
            // spinner with its error-to-alert handling.
            if (NavController.IsShowActivityIndicatorProcess(item.ActionType))
            {
                await ShowActivityIndicator(async () =>
                {
                    await NavController.StartAProcess(item);
                });
            }
            else
            {
                await NavController.StartAProcess(item);
            }
        }

        public void UpdateLoggedInStatus()
        {
            // Does nothing unless the RxAccount feature is enabled; otherwise each row's view
            // model is initialised again.
            if (!Features.IsEnableRxAccount) { return; }
            foreach (ProcessMenuItemViewModel itemVM in ItemViewModels)
            {
                itemVM.Init();
            }
        }

        public void UpdateActiveSideMenuTab()
        {
            foreach (ProcessMenuItemViewModel itemVM in ItemViewModels)
            {
                itemVM.UpdateActiveSideMenuTab();
            }
        }

        public int GetTopBarHeight()
        {
            // Only iOS reserves the status bar height; on other platforms the menu starts at y 0.
            int top = Device.RuntimePlatform == Device.iOS ? (int)Screen.iOSStatusBarHeight : 0;
            return top;
        }

        /// <summary>
        /// Builds the banner, then rows, inserting a group strip whenever DrawerGroup changes. The
        /// last row is followed by a 1-unit line, and everything is wrapped in a filling outer
        /// layout. Example: groups A, A, B give banner, optional leading strip, A, A, strip, B,
        /// line.
        /// </summary>
        public StackLayout GenerateMenu()
        {
			List<AppProcess> items = HomeController.GetSideMenuItems();
			StackLayout content = new StackLayout() { Spacing = 0, BackgroundColor = (Color)Application.Current.Resources["MenuCItemSeparatorColor"] };
            content.Children.Add(GenerateTopBanner());
            string previousGroup = "";
            if (items.Count > 0)
            {
                // Seeding from the first item keeps the loop from adding a strip before the first
                // row.
                previousGroup = items[0].DrawerGroup;
                // The leading strip is added only when the banner and group colours differ;
                // otherwise the banner runs straight into the first row.
                if ((Color)Application.Current.Resources["MenuCBannerBackgroundColor"] != (Color)Application.Current.Resources["MenuCGroupBackgroundColor"])
                {
                    content.Children.Add(GetMenuGroupView(default));
                }
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (previousGroup != items[i].DrawerGroup)
                {
                    content.Children.Add(GetMenuGroupView(items[i]));
                    previousGroup = items[i].DrawerGroup;
                }
                content.Children.Add(GetMenuItemView(items[i]));
            }
			BoxView LastBorderLine = new BoxView() { HeightRequest=1, BackgroundColor = (Color)Application.Current.Resources["MenuCItemBackgroundColor"] };
			content.Children.Add(LastBorderLine);
			StackLayout layout = new StackLayout() { Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = (Color)Application.Current.Resources["MenuCItemBackgroundColor"] };
			layout.Children.Add(content);
            return layout;
        }

        public View GetMenuItemView(AppProcess item)
        {
            // The row's view model is registered so login and active-tab updates reach it later.
            var SideMenuItem = new ProcessMenuItem(item);
            ItemViewModels.Add(SideMenuItem.BindingContext as ProcessMenuItemViewModel);
            var sideMenu_TapGestureRecognizerTapped = new TapGestureRecognizer();
            sideMenu_TapGestureRecognizerTapped.Tapped += async (s, e) =>
            {
                if (IsBusy) { return; }
                await ItemClicked(item);
            };
            SideMenuItem.GestureRecognizers.Add(sideMenu_TapGestureRecognizerTapped);
            return (SideMenuItem);
        }

		/// <summary>
		/// The strip does not read item, which is why default is passed for the leading strip; it
		/// is a 5-unit-high bar in the group colour.
		/// </summary>
		public View GetMenuGroupView(AppProcess item)
		{
			StackLayout groupView = new StackLayout()
            {
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = (Color)Application.Current.Resources["MenuCGroupBackgroundColor"],
                Padding = new Thickness(10,0),
                HeightRequest = 5
            };
            return groupView;
		}

        public StackLayout GenerateTopBanner()
        {
            // Fixed 120-unit-high banner holding only the brand logo.
            StackLayout content = new StackLayout() { Spacing = 0, BackgroundColor = (Color)Application.Current.Resources["MenuCBannerBackgroundColor"], HeightRequest = 120, Padding = new Thickness(15, 0) };
            var brand = new Image() { Source = Images.BrandLogoWhite, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start };
			brand.Style = (Style)Application.Current.Resources["MenuCTopBrandImageStyle"];
            content.Children.Add(brand);
            // Screen readers get the brand name as both name and help text, and the banner is a
            // single element in the accessibility tree.
            content.SetValue(AutomationProperties.NameProperty, AppText.Get("BrandName"));
            content.SetValue(AutomationProperties.HelpTextProperty, AppText.Get("BrandName"));
            content.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            return content;
        }

        #region Alerts, Dialogs, Activity Indicator

        void SetupActivityIndicator()
        {
            // Hides the spinner as soon as any alert or dialog popup appears, so the popup is not
            // left under a visible spinner.
            AlertPopup.AlertShowed += (source, args) =>
            {
                hideActivityIndicator();
            };
            DialogPopup.DialogShowed += (source, args) =>
            {
                hideActivityIndicator();
            };
        }

        void showActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                ActivitySpinner.IsVisible = true;
            });
        }

        void hideActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                ActivitySpinner.IsVisible = false;
            });
        }

        public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            // Off the main thread the work is posted and awaited, so callers awaiting it await the
            // wrapped action and any alert it raises.
            if (ThreadsControl.IsOnMainThread)
            {
                // On the main thread the work runs directly.
                await showActivityIndicator(a, alertTitle);
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await showActivityIndicator(a, alertTitle);
                });
            }
        }

        /// <summary>
        /// The spinner is hidden on success and on both error paths. A passed alertTitle overrides
        /// the exception's own title. Example: alertTitle null and a UserException titled "X"
        /// produce an alert titled "X" with the exception's message. The alert is awaited, so the
        /// caller resumes only after it is dismissed.
        /// </summary>
        async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            try
            {
                showActivityIndicator();
                await a();
                hideActivityIndicator();
            }
            catch (UserException err)
            {
                Analytics.LogException(err);
                hideActivityIndicator();
                alertTitle = alertTitle ?? err.Title;
                await ShowAlert(alertTitle, (err.Message));
            }
            catch (Exception err)
            {
                Analytics.LogException(err);
                hideActivityIndicator();
                string title, msg;
                // Other exceptions are mapped to a user-facing title and message by
                // UserException.TranslateException before the alert is shown.
                UserException.TranslateException(err, out title, out msg);
                alertTitle = alertTitle ?? title;
                await ShowAlert(alertTitle, msg);
            }
        }

        /// <summary>
        /// The popup is reset and filled on the UI thread, then the returned bool is whatever
        /// DialogPopup.GetAnswer yields for the user's choice.
        /// </summary>
        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                var lbl = new Label { Text = message };
                lbl.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.Set(title, lbl, yesBtnTitle, noBtnTitle);
            });
            var answer = await DialogPopup.GetAnswer();
            return answer;
        }

        /// <summary>
        /// Same as the text overload but takes a ready-made view as the message.
        /// </summary>
        public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            });
            var answer = await DialogPopup.GetAnswer();
            return answer;
        }

        /// <summary>
        /// Like ShowDialog with a text message, adding an image through SetWithIcon.
        /// </summary>
        public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                var lbl = new Label { Text = message };
                lbl.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.SetWithIcon(title, lbl, imageSource, yesBtnTitle, noBtnTitle);
            });
            var answer = await DialogPopup.GetAnswer();
            return answer;
        }

        /// <summary>
        /// Resets and fills AlertPopup on the UI thread, then waits until the alert is answered; no
        /// value is returned.
        /// </summary>
        public async Task ShowAlert(string title, string message, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                var lbl = new Label { Text = message };
                lbl.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.Set(title, lbl, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                var lbl = new Label { Text = message };
                lbl.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.SetWithIcon(title, lbl, imageSource, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        public async Task ShowAlert (string title, View messageView, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                AlertPopup.Set(title, messageView, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }
        #endregion Alerts, Dialogs, Activity Indicator

    }
}

/*
 * Builds a menu that slides down from under the title bar and lists processes from HomeController,
 * split by drawer group. The same view also hosts the spinner, alert and dialog popups used while
 * those processes run. The constructor sizes the menu, overlay and title bar from the screen and
 * the title-bar style, builds the item views, and wires taps on the overlay, menu, title bar and
 * logo to hide the menu. ShowMenu and HideMenu share one semaphore and the IsBusy flag: a call
 * made while another animation holds the semaphore returns at once, and taps are ignored while
 * IsBusy is set. Item taps go through ItemClicked to NavController, optionally wrapped by
 * ShowActivityIndicator, which turns failures into an alert.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuB : ContentView, IMenu
    {
        public event EventHandler<AnimateMenuEventArgs> BeginHide;
        public event EventHandler<AnimateMenuEventArgs> FinishedHide;
        public event EventHandler<AnimateMenuEventArgs> BeginShow;
        public event EventHandler<AnimateMenuEventArgs> FinishedShow;
        /// <summary>
        /// Set in the constructor to the screen height minus the top bar; it is both the hidden
        /// offset (TranslationY = -MenuHeight) and the Y range reported in the animation event
        /// args.
        /// </summary>
        public double MenuHeight;
        public double MenuWidth;
        /// <summary>
        /// Shared by the logo rotation and the menu translation and passed to subscribers in the
        /// event args, so every part of the show or hide runs for the same time.
        /// </summary>
        public uint AnimateDuration = 400;

        /// <summary>
        /// True from when a show or hide takes the semaphore until its animation ends; the tap
        /// handlers and GetIsBusy read it to drop input during that time.
        /// </summary>
        bool IsBusy;

        /// <summary>
        /// A single slot, so at most one show or hide runs at a time; callers that find it taken
        /// return instead of waiting in a queue.
        /// </summary>
        SemaphoreSlim semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Filled by GetMenuItemView while GenerateMenu runs, so the login and active-tab updates
        /// reach every item built in the constructor.
        /// </summary>
        List<ProcessMenuItemViewModel> ItemViewModels = new List<ProcessMenuItemViewModel>();
        StackLayout MenuLayout;

        public MenuB()
        {
            InitializeComponent();

            // Flags set to None make the bounds absolute units. Example: screen height 800 and top
            // bar 64 give MenuHeight 736, so the menu and overlay start at y = 64 and are 736
            // high.
            AbsoluteLayout.SetLayoutFlags(Menu, AbsoluteLayoutFlags.None);
            var topBarHeight = GetTopBarHeight();
            MenuHeight = Screen.Height - topBarHeight;
            MenuWidth = 0.7 * Screen.Width;
            AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0, topBarHeight, Screen.Width, MenuHeight));

            // The generated list is wrapped in an outer StackLayout for Menu.Content, while
            // MenuLayout keeps a reference to the inner list itself.
            var wrap = new StackLayout()
            {
                Children = { (MenuLayout = GenerateMenu()) }
            };

            Menu.Content = wrap;

            AbsoluteLayout.SetLayoutFlags(Overlay, AbsoluteLayoutFlags.None);
            // The style is looked up by key in the application resources, so that key must exist
            // when this view is constructed.
            Overlay.Style = (Style)Xamarin.Forms.Application.Current.Resources["MenuBOverlayStyle"];
            AbsoluteLayout.SetLayoutBounds(Overlay, new Rectangle(0, topBarHeight, Screen.Width, MenuHeight));

            AbsoluteLayout.SetLayoutFlags(StaticTitleBar, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(StaticTitleBar, new Rectangle(0, 0, Screen.Width, topBarHeight));

            // One recognizer is shared by four views, so a tap on the backdrop, the menu
            // background, the title bar or the logo hides the menu; item rows get their own
            // recognizers in GetMenuItemView.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                if (IsBusy)
                    return;

                await HideMenu();
            };

            Overlay.GestureRecognizers.Add(tapGestureRecognizer);
            Menu.GestureRecognizers.Add(tapGestureRecognizer);
            StaticTitleBar.GestureRecognizers.Add(tapGestureRecognizer);
            TitleBarMenuLogo.GestureRecognizers.Add(tapGestureRecognizer);
        }

        public async Task ShowMenu()
        {
            // A show requested while a show or hide is running is dropped, not queued.
            if (semaphore.CurrentCount == 0)
            {
                System.Console.WriteLine("SEMAPHORE EARLY EXIT SHOW SIDE MENU");
                return;
            }

            await semaphore.WaitAsync();

            IsBusy = true;
            #region "Handle the menu item's highlighted status"
            // Highlights are refreshed before the menu slides in, so the visible rows already show
            // the current tab.
            UpdateActiveSideMenuTab();
            #endregion

            if (BeginShow != null)
            {
                // The args describe the slide as Y going from 0 to MenuHeight, while the menu
                // itself moves from -MenuHeight to 0; subscribers use these values to move their
                // own content in step.
                var eventArgs = new AnimateMenuEventArgs
                {
                    Animate = true,
                    Duration = AnimateDuration,
                    FromX = 0,
                    FromY = 0,
                    ToX = 0,
                    ToY = MenuHeight
                };
                BeginShow(this, eventArgs);
            }

            // The menu is first placed fully above its slot, so each show starts from the hidden
            // position.
            Menu.TranslationY = -MenuHeight;
            // The logo turns to 90 degrees while the menu slides down, and the method continues
            // only when both animations have ended.
            await Task.WhenAll(
                TitleBarMenuLogo.RotateTo(90, AnimateDuration),
                Menu.TranslateTo(0, 0, AnimateDuration, Easing.SinInOut)
            );
            // IsBusy is cleared before FinishedShow runs, but the semaphore is released after it,
            // so a HideMenu called from a FinishedShow handler finds the count at zero and returns
            // at once.
            IsBusy = false;

            if (FinishedShow != null)
                FinishedShow(this, null);

            semaphore.Release();
        }

        public async Task HideMenu(bool animate = true)
        {
            // As in ShowMenu, a hide requested during another animation returns without waiting.
            if (semaphore.CurrentCount == 0)
            {
                System.Console.WriteLine("SEMAPHORE EARLY EXIT HIDE SIDE MENU");
                return;
            }

            await semaphore.WaitAsync();
            IsBusy = true;
            if (BeginHide != null)
            {
                // The animate flag is forwarded so subscribers can snap into place when the menu
                // does too.
                var eventArgs = new AnimateMenuEventArgs
                {
                    Animate = animate,
                    Duration = AnimateDuration,
                    FromX = 0,
                    FromY = MenuHeight,
                    ToX = 0,
                    ToY = 0
                };
                BeginHide(this, eventArgs);
            }

            // Make sure the Side Menu loading spinner is hidden when closing the Side Menu
            hideActivityIndicator();

            // Without animation the logo and menu are set straight to their hidden values, with
            // TranslationX also reset to 0, and nothing is awaited.
            if (animate)
            {
                await Task.WhenAll(
                    TitleBarMenuLogo.RotateTo(0, AnimateDuration),
                    Menu.TranslateTo(0, -MenuHeight, AnimateDuration, Easing.SinInOut)
                );
            }
            else
            {
                TitleBarMenuLogo.Rotation = 0;
                Menu.TranslationX = 0;
                Menu.TranslationY = -MenuHeight;
            }
            IsBusy = false;

            if (FinishedHide != null)
                FinishedHide(this, null);

            semaphore.Release();
        }

        public bool GetIsBusy()
        {
            return IsBusy;
        }

        /// <summary>
        /// The click is logged before the busy check, so taps during an animation are recorded but
        /// do not start a process.
        /// </summary>
        public async Task ItemClicked(AppProcess item)
        {
            System.Console.WriteLine("SideMenu item clicked: " + item.Title);
            Analytics.LogInfo("SideMenu_Clicked", $"Side menu {item.Title} clicked");

            if (IsBusy)
                return;

            // NavController decides from the action type whether the process runs under the
            // spinner; only that path catches errors and shows an alert, while in the other path
            // exceptions reach the caller.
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
            // Without the account feature enabled the items are left as they are; otherwise each
            // view model re-runs Init to pick up the new login state.
            if (!Features.IsEnableRxAccount)
                return;

            foreach (var vm in ItemViewModels)
            {
                vm.Init();
            }
        }

        public void UpdateActiveSideMenuTab()
        {
            foreach (var item in ItemViewModels)
            {
                item.UpdateActiveSideMenuTab();
            }
        }

        public StackLayout GenerateMenu()
        {
            // A group header is added only when an item's DrawerGroup differs from the previous
            // one, and none comes before the first item. Example: groups A, A, B, A give A, A,
            // header B, B, header A, A.
            var items = HomeController.GetSideMenuItems();

            var menu = new StackLayout
            {
                Spacing = 1,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["MenuBItemSeparatorColor"],
            };

            string group = "";
            // An empty list leaves group unset and returns a menu with no children.
            if (items.Count > 0)
                group = items[0].DrawerGroup;
            for (int i = 0; i < items.Count; i++)
            {
                if (group != items[i].DrawerGroup)
                {
                    menu.Children.Add(GetMenuGroupView(items[i]));
                    group = items[i].DrawerGroup;
                }
                menu.Children.Add(GetMenuItemView(items[i]));
            }

            return menu;
        }

        public View GetMenuItemView(AppProcess item)
        {
            var menuItem = new ProcessMenuItem(item);

            // 把MenuItem加入List，以便日後需要該Item的ViewModel來更新狀態時可以快速抓出來
            ItemViewModels.Add(menuItem.BindingContext as ProcessMenuItemViewModel);

            // The recognizer goes on the item's Content, and the IsBusy check is repeated so taps
            // during a menu animation do nothing.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                if (IsBusy)
                    return;

                await ItemClicked(item);
            };

            menuItem.Content.GestureRecognizers.Add(tapGestureRecognizer);

            // The accessibility name is CustomLabel when it is not empty, otherwise the localised
            // text for "SideMenu_" plus the title.
            var name = !string.IsNullOrEmpty(item.CustomLabel) ? item.CustomLabel : AppResources.Get($"SideMenu_{item.Title}");
            menuItem.SetValue(AutomationProperties.NameProperty, name);
            menuItem.SetValue(AutomationProperties.HelpTextProperty, AppResources.Get("Btn_HelpProperty"));
            menuItem.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            return menuItem;
        }

        public View GetMenuGroupView(AppProcess item)
        {
            var layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["MenuBGroupBackgroundColor"],
                Padding = new Thickness(20, 0),
                HeightRequest = 30
            };
            // An empty group name still yields a 30-unit band in the group colour, but with no
            // label.
            if (string.IsNullOrEmpty(item.DrawerGroup))
            {
                return layout;
            }

            var label = new Label
            {
                Text = AppResources.Get($"SideMenu_Group_{item.DrawerGroup}"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MenuBGroupLabelStyle"]
            };
            layout.Children.Add(label);

            return layout;
        }

        /// <summary>
        /// Adds the iOS status bar height, or 0 elsewhere, to every HeightRequest setter in
        /// TitleBarStyle. Example: a status bar of 20 and a setter of 44 give 64.
        /// </summary>
        public int GetTopBarHeight()
        {
            int topBarHeight;
            if (Device.RuntimePlatform == Device.iOS)
                topBarHeight = (int)Screen.iOSStatusBarHeight;
            else
                topBarHeight = 0;

            var titleBarStyle = (Style)Xamarin.Forms.Application.Current.Resources["TitleBarStyle"];
            foreach (Xamarin.Forms.Setter setter in titleBarStyle.Setters)
            {
                if (setter.Property == Xamarin.Forms.VisualElement.HeightRequestProperty)
                {
                    topBarHeight += SafeConvert.ToInt(setter.Value);
                }
            }

            return topBarHeight;
        }

        void SetupActivityIndicator()
        {
            // Once subscribed, the spinner is hidden whenever an alert or dialog is shown, so it
            // does not stay over the popup.
            AlertPopup.AlertShowed += (source, args) => hideActivityIndicator();
            DialogPopup.DialogShowed += (source, args) => hideActivityIndicator();
        }

        void showActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                this.ActivitySpinner.IsVisible = true;
            });
        }

        void hideActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                this.ActivitySpinner.IsVisible = false;
            });
        }

        public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            // On the main thread the work runs directly; otherwise it is posted to the main
            // thread.
            if (ThreadsControl.IsOnMainThread)
            {
                await showActivityIndicator(a, alertTitle);
            }
            else
            {
                // Off the main thread the work is posted and awaited, so the caller's await
                // finishes after the process has run and any error alert has been answered.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await showActivityIndicator(a, alertTitle);
                });
            }
        }

        /// <summary>
        /// The spinner stays up while the work runs and is hidden on success or before any alert. A
        /// UserException keeps its own title and message; other exceptions go through
        /// TranslateException. A title passed by the caller takes precedence over both, and errors
        /// from ShowAlert itself reach the caller.
        /// </summary>
        async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            try
            {
                showActivityIndicator();

                await a();
                hideActivityIndicator();
            }
            catch (UserException ex1)
            {
                Analytics.LogException(ex1);
                hideActivityIndicator();

                alertTitle = alertTitle ?? ex1.Title;

                await ShowAlert(alertTitle, ex1.Message);
            }
            catch (Exception ex)
            {
                Analytics.LogException(ex);
                hideActivityIndicator();

                string title, msg;
                UserException.TranslateException(ex, out title, out msg);

                alertTitle = alertTitle ?? title;

                await ShowAlert(alertTitle, msg);
            }
        }

        /// <summary>
        /// The popup is reset and filled on the UI thread, then the method waits for the yes or no
        /// answer from GetAnswer.
        /// </summary>
        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                this.DialogPopup.Reset();

                var label = new Label
                {
                    Text = message,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"],
                    HorizontalTextAlignment = TextAlignment.Center,
                };

                this.DialogPopup.Set(title, label, yesBtnTitle, noBtnTitle);
            });

            bool answer = await this.DialogPopup.GetAnswer();

            return answer;
        }

        /// <summary>
        /// Same flow as the text version, but the caller's view is used as the message with no
        /// style applied.
        /// </summary>
        public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                this.DialogPopup.Reset();

                this.DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            });

            bool answer = await this.DialogPopup.GetAnswer();

            return answer;
        }

        /// <summary>
        /// Same flow as ShowDialog, with an image source passed to SetWithIcon.
        /// </summary>
        public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                this.DialogPopup.Reset();

                var label = new Label
                {
                    Text = message,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"],
                    HorizontalTextAlignment = TextAlignment.Center,
                };

                this.DialogPopup.SetWithIcon(title, label, imageSource, yesBtnTitle, noBtnTitle);
            });

            bool answer = await this.DialogPopup.GetAnswer();

            return answer;
        }

        /// <summary>
        /// Alerts wait only until the popup is dismissed and return no value.
        /// </summary>
        public async Task ShowAlert(string title, string message, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                this.AlertPopup.Reset();

                var label = new Label
                {
                    Text = message,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"],
                    HorizontalTextAlignment = TextAlignment.Center,
                };

                this.AlertPopup.Set(title, label, okBtnTitle);
            });

            await this.AlertPopup.WaitAnswer();
        }

        public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                this.AlertPopup.Reset();

                var label = new Label
                {
                    Text = message,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"],
                    HorizontalTextAlignment = TextAlignment.Center,
                };

                this.AlertPopup.SetWithIcon(title, label, imageSource, okBtnTitle);
            });

            await this.AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// The caller's view is shown as given, without the dialog message style.
        /// </summary>
        public async Task ShowAlert(string title, View messageView, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                this.AlertPopup.Reset();

                this.AlertPopup.Set(title, messageView, okBtnTitle);
            });

            await this.AlertPopup.WaitAnswer();
        }
    }
}

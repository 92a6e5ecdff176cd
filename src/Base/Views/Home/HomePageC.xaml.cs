/*
 * Builds and runs a home screen page: a title bar and a content area placed in code, a grouped
 * menu of tappable rows, a sliding side menu, and popups for alerts, dialogs and app rating. Setup
 * waits for the first OnAppearing, which links popups to hiding the spinner, builds the menu and
 * then creates the side menu. Menu rows come from HomeController.GetHomeMenuItems and pass through
 * GenerateMenu, GenerateGroup and GenerateItem. A tap on a row reaches ItemClicked, which hands
 * the item to NavController, sometimes wrapped by ShowActivityIndicator, which logs any failure
 * and reports it through ShowAlert. The Show* popup methods fill the popup on the UI thread and
 * then await its answer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.UIControls;

namespace TorvaNia.Base.Views.Home
{
    public partial class HomePageC : ContentPage, IHomePage
    {
        /// <summary>
        /// Assigned only in SetUpSideMenu, so CleanUp depends on OnAppearing having run first.
        /// </summary>
        private IMenu                   SideIMenu;
        /// <summary>
        /// Guards OnAppearing so setup runs once per page instance, even if the page appears again.
        /// </summary>
        private bool                    Initialized;

        /// <summary>
        /// Init a little out of the ordinary.  The HomePage expects the Connection, but it may not be set yet, so tread lightly.
        /// </summary>
        public HomePageC()
        {
            System.Console.WriteLine("##Home Page C Ctor##");
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);

            // Flags None makes the bounds absolute units rather than proportions: the title bar
            // spans the full width and is TopAreaHeight tall.
            AbsoluteLayout.SetLayoutFlags(titleBarC, Xamarin.Forms.AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(titleBarC, new Rectangle(0, 0, Screen.Width, Screen.TopAreaHeight));

			AbsoluteLayout.SetLayoutFlags(MainContentWrapper, Xamarin.Forms.AbsoluteLayoutFlags.None);
            // The content starts just below the title bar and takes the rest of the height, e.g.
            // Height 800 and TopAreaHeight 64 place it at y 64 with height 736.
            AbsoluteLayout.SetLayoutBounds(MainContentWrapper, new Rectangle(0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight));

            System.Console.WriteLine("##End Home Page C Ctor##");
        }

        /// <summary>
        /// When the page appears init everything and call to load the page.  Has to happen on appear instead of the ctor so that a fresh copy of
        /// the page can be loaded on a review where.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A second pass would add a second menu copy and subscribe every event handler again.
            if (Initialized)
                return;

            Initialized = true;
            // Order matters: LoadPage builds the menu content, and SetUpSideMenu then links the
            // side menu, which slides MainContent.
            SetupActivityIndicator();
            LoadPage();
            SetUpSideMenu();
        }

        /// <summary>
        /// Mainly there to call GenerateMenu and to setup the messages view.
        /// </summary>
        public void LoadPage()
        {
            ActivitySpinner.IsVisible = true;
            var menuHolder = GenerateMenu();
            // Children.Add appends, which is why the Initialized guard keeps this to one call per
            // page.
            MainContent.Children.Add(menuHolder);

            ActivitySpinner.IsVisible = false;            
        }

        public void CrashButton_Clicked(object sender, System.EventArgs e)
        {
            Crashlytics.Crashlytics.Instance.Crash();
        }

        /// <summary>
        /// Generates the items defined in the global resource page
        /// </summary>
        /// <returns>The menu.</returns>
        public StackLayout GenerateMenu()
        {
            // Only items that share a HomeGroup with their direct neighbours are merged, so groups
            // A, A, B, A give three frames: [A, A], [B] and [A].
            var items = HomeController.GetHomeMenuItems();

			var layout = new StackLayout
			{
				Spacing = 20
			};

            // With no company pages the menu gets 15 on every side; otherwise the top padding is 0
            // and the other sides stay at 15.
            if (HomeController.CompanyInfo.Pages == null || HomeController.CompanyInfo.Pages.Count == 0)
                layout.Padding = new Thickness(15);
			else
                layout.Padding = new Thickness(15, 0, 15, 15);

            string currentGroup = "";
            var frames = new List<List<AppProcess>>();
            foreach (var item in items)
            {
                // The Count check forces a new group for the first item even when its HomeGroup
                // equals the starting empty string, which keeps the index on the next branch
                // valid.
                if (frames.Count == 0 || currentGroup != item.HomeGroup)
                {
                    currentGroup = item.HomeGroup;
                    var group = new List<AppProcess>();
                    group.Add(item);
                    frames.Add(group);
                } else {
                    // Appends to the most recent group, which exists because the first item always
                    // creates one.
                    frames[frames.Count - 1].Add(item);
                }
            }
            
            foreach(var groupItems in frames) {
                var frame = new Frame();
                frame.BackgroundColor = Color.White;
                frame.CornerRadius = 5;
                frame.Padding = new Thickness(2, 2, 2, 2);
                // Every group here has at least one item, which GenerateGroup needs because it
                // reads items[0].
                frame.Content = GenerateGroup(groupItems);
                layout.Children.Add(frame);
            }

            return layout;
        }

        /// <summary>
        /// Generates a group: its label followed by one row per item.
        /// </summary>
        /// <returns>The group.</returns>
        public StackLayout GenerateGroup(List<AppProcess> items)
        {
            StackLayout itemStack = new StackLayout
            {
                Padding = new Thickness(20,0),
                BackgroundColor = Color.White
            };

            // With Spacing 1, this stack's separator colour shows through the 1-unit gaps between
            // rows, whose own background is the group colour, and so forms the divider lines.
            var itemInnerStack = new StackLayout
            {
                Spacing = 1,
                BackgroundColor = (Color)Application.Current.Resources["HomeCItemSeparatorColor"]
            };
            // The group's heading comes from the first item's HomeGroup, since all items in a
            // group share it.
            itemInnerStack.Children.Add(GenerateGroupLabel(items[0].HomeGroup));
            foreach (var item in items) {
                itemInnerStack.Children.Add(GenerateItem(item));
            }
            itemStack.Children.Add(itemInnerStack);

            return itemStack;
        }

        public View GenerateItem(AppProcess item) {
            var grid = new Grid();
            // Three columns of icon 50, flexible text and a 10-wide arrow, in one row 60 high.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            grid.BackgroundColor = (Color)Application.Current.Resources["HomeCGroupBackgroundColor"];

            // A non-empty CustomLabel wins; otherwise the title is looked up, e.g. Title "Pay"
            // gives key "HomeMenu_Pay".
            var labelText = !String.IsNullOrEmpty(item.CustomLabel) ? item.CustomLabel : i18n.AppResources.Get("HomeMenu_" + item.Title);
            var icon = new Image() { Source = item.ImageSource };
            icon.VerticalOptions = LayoutOptions.Center;
            icon.Style = (Style)Application.Current.Resources["HomeCItemImageStyle"];
            grid.Children.Add(icon, 0, 0);

            var textStack = new StackLayout();
            textStack.Spacing = 0;
            textStack.VerticalOptions = LayoutOptions.Center;
            textStack.HorizontalOptions = LayoutOptions.FillAndExpand;

            var optionLabel = new Label() { Text = labelText };
            optionLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            optionLabel.Style = (Style)Application.Current.Resources["HomeCItemLabelStyle"];
            textStack.Children.Add(optionLabel);

            // The description is always keyed from Title ("HomeMenu_Pay_Description"), even when a
            // CustomLabel replaces the title text.
            var descriptionLabel = new Label() { Text = i18n.AppResources.Get("HomeMenu_" + item.Title + "_Description") };
            descriptionLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            descriptionLabel.Style = (Style)Application.Current.Resources["HomeCItemDescriptionStyle"];
            textStack.Children.Add(descriptionLabel);
            grid.Children.Add(textStack, 1, 0);
            
            var arrowImage = new Image() { Source = Images.ArrowRight };
            arrowImage.VerticalOptions = LayoutOptions.Center;
            arrowImage.Style = (Style)Application.Current.Resources["HomeCArrowImageStyle"];
            grid.Children.Add(arrowImage, 2, 0);

            var clicked = new TapGestureRecognizer();
            // The lambda captures this row's item, so each row starts its own process.
            clicked.Tapped += async (s, e) => { await ItemClicked(item); };
            grid.GestureRecognizers.Add(clicked);

            // The whole row is exposed to screen readers as one element, named by the visible
            // title with the description as help text.
            grid.SetValue(AutomationProperties.NameProperty, labelText);
            grid.SetValue(AutomationProperties.HelpTextProperty, descriptionLabel.Text);
            grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            
            return grid;
        }

        public View GenerateGroupLabel(string groupText)
        {
            var innerStack = new StackLayout();
            innerStack.VerticalOptions = LayoutOptions.Fill;
            innerStack.HorizontalOptions = LayoutOptions.Fill;
            innerStack.BackgroundColor = (Color)Application.Current.Resources["HomeCGroupBackgroundColor"];
            innerStack.HeightRequest = 50;

            // The heading text is looked up by group, e.g. group "Account" reads key
            // "HomeMenu_Group_Account"; the same text is used as both the accessible name and
            // help.
            var label = new Label() { Text = i18n.AppResources.Get("HomeMenu_Group_" + groupText) };
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            label.Style = (Style)Application.Current.Resources["HomeCGroupLabelStyle"];
            
            innerStack.SetValue(AutomationProperties.NameProperty, label.Text);
            innerStack.SetValue(AutomationProperties.HelpTextProperty, label.Text);
            innerStack.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            innerStack.Children.Add(label);

            return innerStack;
        }

        /// <summary>
        /// Do not allow a back button press;
        /// </summary>
        /// <returns><c>true</c>, if back button pressed was oned, <c>false</c> otherwise.</returns>
        protected sealed override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the navigation stack is not popped and
            // the page stays.
            return true;   
        }

        public async void CleanUp()
        {
            ActivitySpinner.IsVisible = false;
            // Passes NavController.IsAtHome as HideMenu's flag, whereas the menu-icon tap always
            // passes true.
            await SideIMenu.HideMenu(NavController.IsAtHome);
            SideIMenu.UpdateLoggedInStatus();
        }

        public async Task ItemClicked(AppProcess item)
        {
            System.Console.WriteLine("HomePage item clicked: " + item.Title);
            Analytics.LogInfo("HomePage_Clicked", $"Home Page menu {item.Title} clicked");
            // Only action types chosen by NavController get the spinner and the alert on failure;
            // for the rest, exceptions from StartAProcess reach the tap handler in GenerateItem.
            if (NavController.IsShowActivityIndicatorProcess(item.ActionType))
                await ShowActivityIndicator(async () => { await NavController.StartAProcess(item); });
            else
                await NavController.StartAProcess(item);
        }

        public void SetUpSideMenu()
        {
            SideIMenu = HomeController.GetSideMenu();
            // The side menu container is shown at the start of a show and hidden only once a hide
            // finishes, so it stays visible while it animates out.
            SideIMenu.FinishedHide += (object sender, AnimateMenuEventArgs e) => {
                SideMenu.IsVisible = false;
            };
            SideIMenu.BeginShow += (object sender, AnimateMenuEventArgs e) => {
                SideMenu.IsVisible = true;
            };
            // Both directions also move MainContent through TransitionMenu, so the page content
            // slides along with the menu.
            SideIMenu.BeginShow += TransitionMenu;
            SideIMenu.BeginHide += TransitionMenu;
            // The side menu is used both as IMenu and as a ContentView; the cast gives null if it
            // is not a ContentView.
            SideMenu.Content = SideIMenu as ContentView;

			var tap = new TapGestureRecognizer();
			tap.Tapped += async (s, e) =>
			{
                // Ignores taps while a show or hide is in progress, so animations never overlap.
                if (SideIMenu.GetIsBusy()) 
                    return;
                
                // The container's visibility tracks the menu state through the handlers above, so
                // it decides whether this tap opens or closes.
                if (SideMenu.IsVisible)
					await SideIMenu.HideMenu(true);
				else
					await SideIMenu.ShowMenu();                
			};
            // The tap goes on the parent of TitleBarRightArea, so the whole container, not only
            // the inner area, reacts.
            var menuIcon = (View)titleBarC.TitleBarRightArea.Parent;
            menuIcon.GestureRecognizers.Add(tap);
            menuIcon.SetValue(AutomationProperties.NameProperty, "menu list button");
            menuIcon.SetValue(AutomationProperties.HelpTextProperty, "menu list button");
            menuIcon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
        }

		private async void TransitionMenu(object sender, AnimateMenuEventArgs args)
		{                
            // When animating, MainContent is first snapped to the From position and then eased to
            // To over Duration milliseconds; otherwise it jumps straight to To.
            if (args.Animate) {
                MainContent.TranslationX = args.FromX;
                MainContent.TranslationY = args.FromY;
                await MainContent.TranslateTo(args.ToX, args.ToY, args.Duration, Easing.SinInOut);
            } else {
                MainContent.TranslationX = args.ToX;
                MainContent.TranslationY = args.ToY;
            }
		}

        private void SetupActivityIndicator()
        {
			// Any alert or dialog that shows hides the spinner, so a popup raised during a process
			// does not sit beside a running indicator.
			AlertPopup.AlertShowed += (source, args) =>
			{
				hideActivityIndicator();
			};

			DialogPopup.DialogShowed += (source, args) =>
			{
                hideActivityIndicator();
			};
        }

        private void showActivityIndicator()
        {
            // Marshalled through EnsureUIThread because callers such as the popup events may not
            // be on the UI thread.
            ThreadsControl.EnsureUIThread(() => ActivitySpinner.IsVisible = true);
        }

        private void hideActivityIndicator() {
            ThreadsControl.EnsureUIThread(() => ActivitySpinner.IsVisible = false);
        }

        /// <summary>
        /// Off the main thread, the work is posted with InvokeOnMainThreadAsync and awaited. The
        /// returned task then completes after the action has run.
        /// </summary>
        public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            // On the main thread the work runs directly; otherwise it is posted there and awaited,
            // so the spinner and alerts are always driven from the UI thread.
            if (ThreadsControl.IsOnMainThread)
                await showActivityIndicator(a, alertTitle);
            else
                await Device.InvokeOnMainThreadAsync(async () => await showActivityIndicator(a, alertTitle));
        }

        private async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            try
            {
                // The spinner is hidden here only on failure; on success it stays up until
                // something else clears it, such as CleanUp or a popup showing.
                showActivityIndicator();
                await a();
            }
            catch (UserException userE)
            {
                Analytics.LogException(userE);
                hideActivityIndicator();
                // A title passed by the caller wins; otherwise the exception's own Title is used,
                // and its Message is shown as is.
                alertTitle = alertTitle ?? userE.Title;
                await ShowAlert(alertTitle, userE.Message);
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                hideActivityIndicator();
                // Other exceptions are turned into a title and message by TranslateException
                // before the alert, with the same rule that the caller's title wins.
                UserException.TranslateException(e, out string eTitle, out string eInnerMessage);
                alertTitle = alertTitle ?? eTitle;
                await ShowAlert(alertTitle, eInnerMessage);
            }
        }

        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null)
        {
            // Reset runs before Set each time so the single shared popup is prepared fresh for
            // this call.
            ThreadsControl.EnsureUIThread(() => {
                DialogPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.Set(title, messageLabel, yesBtnTitle, noBtnTitle);
            });

            // The caller resumes with the user's yes or no only once GetAnswer's task completes.
            var result = await DialogPopup.GetAnswer();
            return result;
        }

        /// <summary>
        /// Same flow as the text overload, but the caller supplies the message view and its
        /// styling.
        /// </summary>
        public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            });

            var result = await DialogPopup.GetAnswer();
            return result;
        }

        /// <summary>
        /// Same flow as ShowDialog with a text message, using SetWithIcon to add an image from
        /// imageSource.
        /// </summary>
        public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() => {
                DialogPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.SetWithIcon(title, messageLabel, imageSource, yesBtnTitle, noBtnTitle);
            });

            var result = await DialogPopup.GetAnswer();
            return result;
        }

        /// <summary>
        /// Returns the int answer produced by RateAppPopup after it has been set up on the UI
        /// thread.
        /// </summary>
        public async Task<int> ShowAppRateDialog()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                RateAppPopup.Set();
            });

            var result = await RateAppPopup.GetAnswer();
            return result;
        }

        /// <summary>
        /// The alert has only an OK button, so nothing is returned; awaiting WaitAnswer lets the
        /// caller, such as the error path in showActivityIndicator, continue only after that task
        /// completes.
        /// </summary>
        public async Task ShowAlert(string title, string message, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() => {
                AlertPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.Set(title, messageLabel, okBtnTitle);
            });

            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// Same as ShowAlert with a text message, plus an image passed to SetWithIcon.
        /// </summary>
        public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() => {
                AlertPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.SetWithIcon(title, messageLabel, imageSource, okBtnTitle);
            });

            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// Variant that takes a ready-made message view instead of building a styled label.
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

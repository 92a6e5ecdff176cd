using System;
using System.Linq;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using static TorvaNia.Base.Services.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    /// <summary>
    /// class for base page includes formatting for content, side menu setup,
    /// activity indicator setup, back button setup. Can override the back action.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePage : ContentPage
    {
        IMenu SideIMenu;
        /// <summary>
        /// Resolved once per page when the field initialisers run, before the constructor body.
        /// </summary>
        protected Services.IAnalytics Analytics = Xamarin.Forms.DependencyService.Get<Services.IAnalytics>();
        protected Services.IPushHandler PushHandler = Xamarin.Forms.DependencyService.Get<Services.IPushHandler>();

        // getter/setter for the page's content's
        public View MainContent { 
            get {
                return MainContentArea.Content;
            }
            set {
                MainContentArea.Content = value;
            }
        }

        // getter/setter for the content where the content of the page is placed, used to make the content
        // scollable or not
        public ScrollView MainContentWrapper
        {
            get
            {
                return MainContentContainer;
            }
            set
            {
                MainContentContainer = value;
            }
        }

        public UIControls.TitleBarDetailView TitleBar {
            get {
                return TitleBarArea;
            }
            set {
                TitleBarArea = value;
            }
        }

        protected AbsoluteLayout Wrapper
        {
            get
            {
                return AbsoluteWrapper;
            }
            set
            {
                AbsoluteWrapper = value;
            }
        }

        // Contructor, initializes the base page content, back button, activity indicator and side menu
        public BasePage()
        {
            InitializeComponent();

            // use our own headers
            NavigationPage.SetHasNavigationBar(this, false);

            // setup the items for the header
            AbsoluteLayout.SetLayoutFlags(TitleBarArea, AbsoluteLayoutFlags.None);
            // Layout flags are None, so these bounds are absolute device units taken from Screen
            // rather than proportions of the page.
            AbsoluteLayout.SetLayoutBounds(TitleBarArea, new Rectangle(0, 0, Screen.Width, Screen.TopAreaHeight));

            // setup the content area in case of scrolling
            AbsoluteLayout.SetLayoutFlags(MainContentContainer, AbsoluteLayoutFlags.None);
            // The scroll area starts below the title bar and fills the remaining height, e.g. a
            // height of 800 with a top area of 64 leaves 736 for content.
            AbsoluteLayout.SetLayoutBounds(MainContentContainer, new Rectangle(0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight));

            SetUpBackButton();
            SetupActivityIndicator();

            // Setup the swipe menu
            SetUpSideMenu();

            // add a event for content scrolling
            MainContentContainer.Scrolled += OnMainContentScroll;
        }

        // Sets up the slide out menu
        public void SetUpSideMenu()
        {
            SideIMenu = HomeController.GetSideMenu();

            // make extra sure the menu is never shown when it's hidden
            SideIMenu.FinishedHide += (object sender, AnimateMenuEventArgs e) =>
            {
                // Hidden only after the hide finishes, so the slide-out animation stays visible
                // while it runs.
                SideMenu.IsVisible = false;
            };

            // make extra sure the menu is only shown when it should be
            SideIMenu.BeginShow += (object sender, AnimateMenuEventArgs e) =>
            {
                // Made visible before the show animation starts, otherwise the menu would slide in
                // while still invisible.
                SideMenu.IsVisible = true;
            };

            // get notified of the transitions needed to slide in from the left
            SideIMenu.BeginShow += TransitionMenu;
            SideIMenu.BeginHide += TransitionMenu;

            // add the menu to the side menu section
            SideMenu.Content = (View)SideIMenu;

            // set up a tap event listener to toggle the side menu (slide in/out from left)
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (object s, EventArgs e) =>
            {
                if (SideIMenu.GetIsBusy()) {
                    return;
                }
                // Visibility of the SideMenu container is the open/closed state here, kept in step
                // by the BeginShow and FinishedHide handlers above.
                if (SideMenu.IsVisible){
                    await SideIMenu.HideMenu(true);
                }else{
                    await SideIMenu.ShowMenu();
                }
            };
            // Only the menu icon toggles the menu; the tap is ignored while the menu is
            // mid-animation, so a second tap cannot start a show and a hide at once.
            TitleBarArea.MenuIcon.GestureRecognizers.Add(tapGestureRecognizer);
        }

        // animation that runs when the menu is toggled
        private async void TransitionMenu(object sender, AnimateMenuEventArgs args) {
            if (args.Animate) {
                // Snap to the start position first so the animation always runs from a known
                // offset, even if a previous translation was interrupted.
                MainContentArea.TranslationX = args.FromX;
                MainContentArea.TranslationY = args.FromY;
                await MainContentArea.TranslateTo(args.ToX, args.ToY, args.Duration, Easing.SinInOut);
            } else {
                // Without animation the content jumps straight to the end position, e.g. when the
                // menu is closed immediately.
                MainContentArea.TranslationX = args.ToX;
                MainContentArea.TranslationY = args.ToY;
            }
        }

        // show/hide back button and side menu
        public void CanNavigateAway(bool enabled) {
            TitleBar.MenuIcon.IsVisible = enabled;
            TitleBar.MenuIcon.IsEnabled = enabled;
            TitleBar.BackBtn.IsVisible = enabled;
            TitleBar.BackBtn.IsEnabled = enabled;
        }

        /// <summary>
        /// Sets up the back button listener
        /// </summary>
        public void SetUpBackButton()
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                try {
                    // Errors from an overridden back action are shown as an alert instead of
                    // escaping the async tap handler.
                    await OnBackActionAsync();
                } catch (Exception exc) {
                    string message;
                    string developerMessage;
                    UserException.TranslateException(exc, out message, out developerMessage);
                    await ShowAlertAsync(message, developerMessage);
                }
            };

            // assign the function to the back nav button
            TitleBarArea.BackBtn.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Back button was pressed for hardware back buttons, which are asynchronous
        /// </summary>
        sealed protected override bool OnBackButtonPressed() {
            // use main thread
            ThreadsControl.EnsureUIThread(async () => {
                try {
                    await OnBackActionAsync();
                } catch (Exception exc) {
                    string message;
                    string developerMessage;
                    UserException.TranslateException(exc, out message, out developerMessage);
                    await ShowAlertAsync(message, developerMessage);
                }
            });

            // Returning true always consumes the hardware back press; the actual navigation is
            // left to OnBackActionAsync, which runs later on the UI thread.
            return true;
        }

        /// <summary>
        /// Goes back, by default go home
        /// </summary>
        protected virtual async Task<bool> OnBackActionAsync() {
            // The spinner stays visible after going home because autoHide is left false.
            await ShowActivityIndicator(async () => {
                NavController.GoHome();
                await Task.FromResult<bool>(true);
            });
            return true;
        }

        /// <summary>
        /// When main content is scrolled, override this to do something
        /// </summary>
        protected virtual void OnMainContentScroll(object sender, ScrolledEventArgs e)
        {
            // do nothing by default
        }

        /// <summary>
        /// On appearing we can load data (async) during this time, 
        /// but underlying page is already loaded so transition will
        /// be smooth
        /// platform-specific tips here:
        /// https://devblogs.microsoft.com/xamarin/backgrounding-with-xamarin-forms/
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }
    }


    /// <summary>
    /// below is for the activity indicator and popup alerts
    /// </summary>
    public partial class BasePage : ContentPage
    {

        // prepares the activity indicator
        private void SetupActivityIndicator()
        {

            // hook two events that hide the spinner after an alert or dialog comes up 
            AlertPopup.AlertShowed += (object source, EventArgs args) =>
            {
                // Any alert or dialog hides the spinner, since the spinner overlay would otherwise
                // sit over the popup.
                ActivitySpinner.IsVisible = false;
            };
            DialogPopup.DialogShowed += (object source, EventArgs args) =>
            {
                ActivitySpinner.IsVisible = false;
            };

        }

        protected bool IsActivityIndicatorActive() {
            return ActivitySpinner.IsVisible;
        }

	    /// <summary>
	    /// Shows the activity indicator
	    /// </summary>
	    /// <param name="a">adds async to this function, which is expected to be awaited on</param>
	    /// <param name="alertTitle">title of the alert if there's an exception</param>
        public async Task ShowActivityIndicator(Func<Task>a, string alertTitle = null, bool autoHide=false)
        {
            // the main thread is the only thread that can update the UI, so if we're not on the main thread, change to it
            if (ThreadsControl.IsOnMainThread)
            {
                await showActivityIndicator(a, alertTitle);
                // Without autoHide the spinner is only hidden on failure or when an alert or
                // dialog shows, so callers that navigate away can leave it up.
                if (autoHide) {
                    ActivitySpinner.IsVisible = false;
                }
            }
            else {
                // Off the main thread the work is posted and awaited, so the returned task
                // completes after the action has run and its errors have been handled.
                await Device.InvokeOnMainThreadAsync(async () => {
                    await showActivityIndicator(a, alertTitle);
                    if (autoHide) {
                        ActivitySpinner.IsVisible = false;
                    }
                });
            }
        }
        private async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            try
            {
                ActivitySpinner.IsVisible = true;
                await a();
            }
            catch (UserException exc)
            {
                Services.Diagnostics.Analytics.LogException(exc, null);
                // The spinner is hidden before the alert so it does not cover the popup; the
                // AlertShowed handler also hides it.
                ActivitySpinner.IsVisible = false;
                // A caller-supplied title takes precedence over the exception's own title.
                alertTitle = alertTitle ?? exc.Title;

                Xamarin.Forms.TextAlignment textAlignment = Xamarin.Forms.TextAlignment.Center;
                // The exception encodes alignment as -1, 0 or 1; any other value falls back to
                // centred text.
                switch (exc.TextAlignment) {
                    case -1:
                        textAlignment = Xamarin.Forms.TextAlignment.Start;
                        break;

                    case 0:
                        textAlignment = Xamarin.Forms.TextAlignment.Center;
                        break;

                    case 1:
                        textAlignment = Xamarin.Forms.TextAlignment.End;
                        break;
                }

                await ShowAlertAsync(alertTitle, exc.Message, "OK", textAlignment);
            }
            catch (Exception exc)
            {
                Services.Diagnostics.Analytics.LogException(exc, null);
                ActivitySpinner.IsVisible = false;
                string message;
                string developerMessage;
                UserException.TranslateException(exc, out message, out developerMessage);
                // For non-user exceptions the translated message becomes the title and the
                // developer message the body, unless a title was passed in.
                alertTitle = alertTitle ?? message;
                await ShowAlertAsync(alertTitle, developerMessage);
            }
        }

        /// <summary>
        /// Popup window asks a question, and must have a yes button and can also have a no button
        /// </summary>
        /// <returns><c>true</c>, if the yes button was chosen, <c>false</c> otherwise.</returns>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="yesBtnTitle">Yes button title.</param>
        /// <param name="noBtnTitle">No button title.</param>
        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null, TextAlignment textAlign=TextAlignment.Center) {
           
            // Setup runs on the UI thread, and a caller off that thread waits for it, before
            // GetAnswer is awaited on the calling thread; a reset popup is expected so that a
            // stale answer is not returned.
            ThreadsControl.EnsureUIThread(() => {
                // Reset clears the previous dialog content before the new title, message and
                // buttons are set.
                DialogPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = textAlign;
                DialogPopup.Set(title, messageLabel, yesBtnTitle, noBtnTitle);
            });
            // True means the yes button was chosen; the no button and any other dismissal both
            // give false.
            return await DialogPopup.GetAnswer();
        }

        public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() => {
                DialogPopup.Reset();
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            });
            return await DialogPopup.GetAnswer();
        }

        public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null) {
            ThreadsControl.EnsureUIThread(() => {
                DialogPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.SetWithIcon(title, messageLabel, imageSource, yesBtnTitle, noBtnTitle);
            });
            return await DialogPopup.GetAnswer();
        }

        public async Task<int> ShowDialogWithThirdButton(string title, View messageView, string thirdButtonTitle, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() => {
                DialogPopup.Reset();
                DialogPopup.SetWithThirdButton(title, messageView, thirdButtonTitle, yesBtnTitle, noBtnTitle);
            });
            // Result codes: 1 for yes, 3 for the third button, 2 for no; yes is checked first, so
            // it wins if both flags are set.
            var accepted = await DialogPopup.GetAnswer();
            if (accepted) {
                return 1;
            }
            if (DialogPopup.ThirdButtonWasClicked) {
                return 3;
            }
            return 2;
        }

        // show an alert that has an ok button c# 7.0 Tasks
        public async Task ShowAlert(string title, string message, string okBtnTitle = null, TextAlignment textAlign= TextAlignment.Center)
        {
            // Unlike the dialogs, the alert setup and the wait for OK both run inside the awaited
            // UI-thread call, so the task ends only after the alert is dismissed.
            await ThreadsControl.EnsureUIThreadAsync(async () => {
                AlertPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = textAlign;
                AlertPopup.Set(title, messageLabel, okBtnTitle);
                await AlertPopup.WaitAnswer();
            });
        }

        // show an alert that has an ok button async c# 7.0 Tasks
        public async Task ShowAlertAsync(string title, string message, string okBtnTitle = null, TextAlignment textAlign= TextAlignment.Center)
        {
            await ThreadsControl.EnsureUIThreadAsync(async () => {
                AlertPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = textAlign;
                AlertPopup.Set(title, messageLabel, okBtnTitle);
                await AlertPopup.WaitAnswer();
            });
        }

        public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null) {
            await ThreadsControl.EnsureUIThreadAsync(async () => {
                AlertPopup.Reset();
                var messageLabel = new Label();
                messageLabel.Text = message;
                messageLabel.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageLabel.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.SetWithIcon(title, messageLabel, imageSource, okBtnTitle);
                await AlertPopup.WaitAnswer();
            });
        }

        public async Task ShowAlertAsync(string title, View messageView, string okBtnTitle = null)
        {
            await ThreadsControl.EnsureUIThreadAsync(async () => {
                AlertPopup.Reset();
                AlertPopup.Set(title, messageView, okBtnTitle);
                await AlertPopup.WaitAnswer();
            });
        }
    }
}

/*
 * Shows a one-button alert with a title, any message view and an optional icon, and lets callers
 * await the button press. Set or SetWithIcon fills the controls, makes the view visible and raises
 * AlertShowed. A caller then awaits WaitAnswer, which finishes once the OK handler completes the
 * shared completion source and then hides the view. Both setters call Reset, which replaces that
 * source, so WaitAnswer should be awaited after Set, not before.
 */
using System;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertView : ContentView
    {
        public event AlertShowedEventHandler AlertShowed;

        public delegate void AlertShowedEventHandler(object source, EventArgs args);

        protected virtual void OnAlertShowed()
        {
            AlertShowed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A fresh source per alert keeps a press on an earlier alert from completing the new one
        /// at once.
        /// </summary>
        TaskCompletionSource<bool> WaitAnswerSource = new TaskCompletionSource<bool>();

        public AlertView()
        {
            InitializeComponent();
            DialogTitle.Margin = new Thickness(0, 10, 0, 20);
            OkBtn.Margin = new Thickness(30, 40, 30, 0);
            DialogMessageView.Margin = new Thickness(0, 20, 0, 0);
        }

        public void Set(string title, View messageView, string okBtnTitle = null)
        {
            Reset();
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;
            DialogIcon.IsVisible = false;

            // A null or empty button title falls back to "OK".
            if (!string.IsNullOrEmpty(okBtnTitle))
            {
                OkBtn.Text = okBtnTitle;
            }
            else
            {
                OkBtn.Text = "OK";
            }

            IsVisible = true;
            OnAlertShowed();
        }

        public void SetWithIcon(string title, View messageView, string imageSource, string okBtnTitle = null)
        {
            Reset();
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;
            DialogIcon.Source = imageSource;
            this.DialogIcon.IsVisible = true;
            this.DialogIcon.HeightRequest = 50;

            if (!string.IsNullOrEmpty(okBtnTitle))
            {
                OkBtn.Text = okBtnTitle;
            }
            else
            {
                OkBtn.Text = "OK";
            }

            IsVisible = true;
            OnAlertShowed();
        }

        public void Reset()
        {
            WaitAnswerSource = new TaskCompletionSource<bool>();
        }

        public async Task WaitAnswer()
        {
            await WaitAnswerSource.Task;
            // Code after the await may not resume on the UI thread, so hiding the view is routed
            // through the UI-thread helper.
            ThreadsControl.EnsureUIThread(() => IsVisible = false);
        }

        private void Ok_Clicked(object sender, EventArgs e)
        {
            // TrySetResult lets taps after the first one pass without throwing.
            WaitAnswerSource.TrySetResult(true);
        }
    }
}

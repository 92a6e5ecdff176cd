/*
 * Shows a dialog view on the UI thread and lets a caller await the user's button choice. Set
 * clears the answer, makes the view visible and raises DialogShowed. GetAnswer polls the shared
 * Answer field on a background task until a button handler writes a nonzero value, then hides the
 * view and returns that value. Call Set before GetAnswer, because an answer left over from an
 * earlier run makes GetAnswer return at once.
 */
namespace TorvaNia.Base.UIControls
{
    using System;
    using System.Threading.Tasks;
    using Services;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class RateAppDialogView : ContentView
    {
        /// <summary>
        /// Zero means still waiting, and GetAnswer keeps polling until a click handler stores a
        /// different value.
        /// </summary>
        private int Answer;

        public RateAppDialogView()
        {
            InitializeComponent();

            DialogTitle.Margin = new Thickness(0, 10, 0, 20);
            DialogButtons.Margin = new Thickness(0, 40, 0, 0);
        }

        public void Set()
        {
            Answer = 0;
            ThreadsControl.EnsureUIThread(() =>
            {
                IsVisible = true;
            });
            OnDialogShowed();
        }

        public void Reset()
        {
            Answer = 0;
        }

        public async Task<int> GetAnswer()
        {
            await Task.Run(() =>
            {
                // This checks every 10 ms on a pool thread, so the UI thread stays free to deliver
                // the clicks that end the loop.
                while (Answer == 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
                ThreadsControl.EnsureUIThread(() =>
                {
                    IsVisible = false;
                });
            });
            return Answer;
        }

        void Yes_Clicked(object sender, EventArgs e)
        {
            Answer = (int)RateAppAnswer.YES;
        }

        void No_Clicked(object sender, System.EventArgs e)
        {
            Answer = (int)RateAppAnswer.NO;
        }

        void Reminder_Clicked(object sender, System.EventArgs e)
        {
            Answer = (int)RateAppAnswer.REMINDER;
        }

        public event DialogShowedEventHandler DialogShowed;
        public delegate void DialogShowedEventHandler(object source, System.EventArgs args);

        protected virtual void OnDialogShowed()
        {
            if (DialogShowed != null)
            {
                DialogShowed(this, System.EventArgs.Empty);
            }
        }
    }
}

/*
 * Shows a modal dialog with a title, a caller-supplied message view, an optional icon and two or
 * three buttons, then lets async code wait for the button choice. Each Set method clears the
 * previous answer, fills in the content, makes the view visible on the UI thread and raises
 * DialogShowed. GetAnswer then polls the shared Answer field until a button handler sets it, and
 * hides the view. Reset removes the extra button added by SetWithThirdButton and puts Yes and No
 * back on one row.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.UIControls
{
    public partial class DialogView : ContentView
    {
        public delegate void DialogShowedEventHandler(object source, EventArgs args);
        public event DialogShowedEventHandler DialogShowed;

        /// <summary>
        /// Null means no button has been pressed yet, true means Yes, and false means No or the
        /// third button. GetAnswer keeps waiting while this is null.
        /// </summary>
        bool? Answer;
        /// <summary>
        /// Set only by the third button. Both No and the third button set Answer to false, so this
        /// flag is the only way to tell them apart.
        /// </summary>
        bool ThirdButtonClicked;

        public DialogView()
        {
            InitializeComponent();

            DialogTitle.Margin = new Thickness(0, 10, 0, 20);
            DialogButtons.Margin = new Thickness(0, 40, 0, 0);
        }

        public bool ThirdButtonWasClicked
        {
            get { return ThirdButtonClicked; }
        }

        #region DIALOG VIEWS
        public void Set(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            // Clearing the answer from an earlier showing keeps GetAnswer from returning a stale
            // result at once.
            Answer = null;
            ThirdButtonClicked = false;
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;
            DialogIcon.IsVisible = false;

            // A null or empty title falls back to the default label, so Set("T", v, "") shows
            // "Yes".
            if (!string.IsNullOrEmpty(yesBtnTitle))
                YesBtn.Text = yesBtnTitle;
            else
                YesBtn.Text = "Yes";

            if (!string.IsNullOrEmpty(noBtnTitle))
                NoBtn.Text = noBtnTitle;
            else
                NoBtn.Text = "No";

            // Only the visibility change goes through EnsureUIThread. DialogShowed is raised right
            // after, on the calling thread.
            ThreadsControl.EnsureUIThread(() => { IsVisible = true; });
            OnDialogShowed();
        }

        public void SetWithIcon(string title, View messageView, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            Answer = null;
            ThirdButtonClicked = false;
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;
            DialogIcon.Source = imageSource;
            DialogIcon.IsVisible = true;
            DialogIcon.HeightRequest = 50;
            DialogIcon.SetValue(AutomationProperties.NameProperty, "Dialog icon");
            DialogIcon.SetValue(AutomationProperties.HelpTextProperty, "Dialog icon");
            DialogIcon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            if (!string.IsNullOrEmpty(yesBtnTitle))
                YesBtn.Text = yesBtnTitle;
            else
                YesBtn.Text = "Yes";

            if (!string.IsNullOrEmpty(noBtnTitle))
                NoBtn.Text = noBtnTitle;
            else
                NoBtn.Text = "No";

            ThreadsControl.EnsureUIThread(() => { IsVisible = true; });
            OnDialogShowed();
        }

        public void SetWithThirdButton(string title, View messageView, string thirdBtnTitle, string yesBtnTitle = null, string noBtnTitle = null)
        {
            Answer = null;
            ThirdButtonClicked = false;
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;
            DialogIcon.IsVisible = false;

            if (!string.IsNullOrEmpty(yesBtnTitle))
                YesBtn.Text = yesBtnTitle;
            else
                YesBtn.Text = "Yes";

            if (!string.IsNullOrEmpty(noBtnTitle))
                NoBtn.Text = noBtnTitle;
            else
                NoBtn.Text = "No";

            // The new button sits in row 0 and spans both columns, and Yes and No move down to row
            // 1. The result is one wide button above the usual pair.
            Button thirdBtn = new Button();
            thirdBtn.Text = thirdBtnTitle;
            thirdBtn.Style = (Style)(Application.Current.Resources["WhiteButton"]);
            thirdBtn.SetValue(AutomationProperties.NameProperty, thirdBtnTitle);
            thirdBtn.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            thirdBtn.SetValue(Grid.RowProperty, 0);
            thirdBtn.SetValue(Grid.ColumnProperty, 0);
            thirdBtn.SetValue(Grid.ColumnSpanProperty, 2);
            YesBtn.SetValue(Grid.RowProperty, 1);
            NoBtn.SetValue(Grid.RowProperty, 1);

            // Setting Answer to false is what releases GetAnswer. Callers then check
            // ThirdButtonWasClicked to learn which false-answering button was used.
            thirdBtn.Clicked += (object sender, EventArgs e) => { Answer = false; ThirdButtonClicked = true; };

            DialogButtons.Children.Add(thirdBtn);

            ThreadsControl.EnsureUIThread(() => { IsVisible = true; });
            OnDialogShowed();
        }

        public void Reset()
        {
            Answer = null;
            ThirdButtonClicked = false;

            // A count of 3 means the button added last by SetWithThirdButton is present at index
            // 2. Removing it and returning Yes and No to row 0 restores the two-button layout.
            if (DialogButtons.Children.Count == 3)
            {
                DialogButtons.Children.RemoveAt(2);
                YesBtn.SetValue(Grid.RowProperty, 0);
                NoBtn.SetValue(Grid.RowProperty, 0);
            }
        }

        public async Task<bool> GetAnswer()
        {
            // Polls every 10 ms on a pool thread, so the awaiting caller is not blocked. Once an
            // answer arrives, the dialog is hidden on the UI thread.
            await Task.Run(() => {
                while (!Answer.HasValue)
                    Thread.Sleep(10);
                ThreadsControl.EnsureUIThread(() => { IsVisible = false; });
            });

            return Answer.Value;
        }
        #endregion

        #region Event Handlers
        void Yes_Clicked(object sender, EventArgs e)
        {
            Answer = true;
        }

        void No_Clicked(object sender, EventArgs e)
        {
            Answer = false;
        }
        #endregion

        /// <summary>
        /// The null check skips raising the event when no handler is attached.
        /// </summary>
        protected virtual void OnDialogShowed()
        {
            if (DialogShowed != null)
                DialogShowed(this, EventArgs.Empty);
        }
    }
}

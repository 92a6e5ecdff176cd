/*
 * Builds a patient's prescription screen with two tabs, a grouped prescription list and a history
 * list, both held in static StackLayouts that the tab buttons swap into one scroll container.
 * Items in refillable groups are tracked in RefillableItem. Checking their boxes drives
 * RefillableClicked, which counts the selection and slides a bottom bar in or out. The bar's right
 * button starts a batch refill through AccountController. A PatientSessionTimer is reset on taps
 * and scrolls and stopped on leaving, except while a detail page is open; on timeout the page pops
 * any detail page, shows an alert, clears the user and goes home. The constructor must build both
 * views before selecting the list tab, and it creates the refill bar only after that.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.i18n;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using TorvaNia.RxWebApi;
using TorvaNia.Configs;

namespace TorvaNia.Base.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PatientPrescriptions : BasePageTabbed
	{
        private PatientPrescriptionsModel Prescriptions;
        private AccountPatient Patient;
        private BottomButtonsView RefillButtons;
        /// <summary>
        /// Number of checked refill boxes, recomputed on each RefillableClicked call and formatted
        /// into the bar's right button text.
        /// </summary>
        private int AmountRefillSelected = 0;
        /// <summary>
        /// Set when a detail page is opened and cleared on reappearing or on timeout; it is read
        /// through PrescriptionDetailShowing.
        /// </summary>
        private bool _prescriptionDetailShowing = false;
        private PatientSessionTimer PatientSessionTimer;
        private bool _resetTimerCalled = false;

        /// <summary>
        /// Static, so each new page instance overwrites the layouts built by the previous one.
        /// </summary>
        public static StackLayout PrescriptionsView;
        public static StackLayout HistoryView;

        private bool PrescriptionDetailShowing
        {
            get
            {
                // Also compares the current page's type name as a string, so the check still holds
                // when the flag was cleared but the detail page is on top; renaming that page
                // class would stop this match.
                return _prescriptionDetailShowing || NavController.CurrentPage.GetType().Name == "PatientPrescriptionDetail";
            }
        }

        /// <summary>
        /// Holds only items from refillable groups, in display order; it is filled during
        /// construction and is not cleared by this class.
        /// </summary>
        private List<PrescriptionItem> RefillableItem = new List<PrescriptionItem>();

        private static TabbedButtonsModel TabbedButtonsInfo = new TabbedButtonsModel
        {
            Button1Text = AppResources.Get("Prescriptions_RxList"),
            Button1LogoOn = Images.TabRxListOn,
            Button1LogoOff = Images.TabRxListOff,
            Button2Text = AppResources.Get("Prescriptions_RxHistory"),
            Button2LogoOn = Images.TabHistoryOn,
            Button2LogoOff = Images.TabHistoryOff
        };

        /// <summary>
        /// An instance field whose right text starts at a count of zero; later counts are written
        /// directly to RefillButtons.RightButton.
        /// </summary>
        private TabbedButtonsModel RefillButtonsInfo = new TabbedButtonsModel
        {
            Button1Text = AppResources.Get("Prescriptions_RefillClear"),
            Button2Text = string.Format(AppResources.Get("Prescriptions_Refill"), 0)
        };

        public PatientPrescriptions(PatientPrescriptionsModel prescriptions, AccountPatient patient)
            : base(TabbedButtonsInfo)
		{
            this.Prescriptions = prescriptions;
            this.Patient = patient;
            // Content is used before InitializeComponent, so the base constructor must already
            // have set it.
            this.Content.BindingContext = this;
			InitializeComponent();
            TitleBar.TitleBarText = Patient.vcFirstName + " " + Patient.vcLastName;
            PrescriptionsViewContainer.Scrolled += OnScroll;
            // These handlers read PatientSessionTimer at click time, so assigning it a few lines
            // later is enough.
            TabButtons.Button1Clicked += (source, args) =>
            {
                PatientSessionTimer.ResetTimer();
                RxListButtonClicked();
            };
            TabButtons.Button2Clicked += (source, args) =>
            {
                PatientSessionTimer.ResetTimer();
                HistoryButtonClicked();
            };

            PatientSessionTimer = new PatientSessionTimer();
            // Timeout is subscribed only when this timer was not yet initialized.
            if (!PatientSessionTimer.IsInitialized)
            {
                PatientSessionTimer.Initialize(AppConfigs.PatientProfileLimit);
                PatientSessionTimer.Timeout += OnTimeout;
            }
                
            // LoadPrescriptionsView fills RefillableItem. RxListButtonClicked then runs
            // HideRefillButtons while RefillButtons is still null, which its null check allows,
            // and LoadRefillButtons comes last.
            LoadPrescriptionsView();
            LoadHistoryView();
            RxListButtonClicked();
            LoadRefillButtons();
        }

        private async void OnTimeout(object sender, EventArgs e)
        {
            System.Console.WriteLine("[PatientPrescription] Timeout!");

            // A detail page uses this same timer, so it is popped first and the alert and home
            // navigation start from this page.
            if (this._prescriptionDetailShowing || NavController.CurrentPage.GetType().Name == "PatientPrescriptionDetail")
            {
                _prescriptionDetailShowing = false;
                NavController.PopPage();
            }

            await ShowActivityIndicator(async () =>
            {
                this.PrescriptionsViewContainer.IsVisible = false;
                await ShowAlertAsync(AppResources.Get("Prescriptions_AlertTitle"),
                    AppResources.Get("Prescriptions_SessionTimeout"));
                // The user is cleared only after the alert is dismissed, and navigation then
                // returns home.
                AccountController.ClearUser();
                NavController.GoHome();
            }, AppResources.Get("Prescriptions_AlertTitle"), true);
        }

        protected override void OnAppearing()
        {
            // Coming back from a detail page restarts the timer and clears the flag that kept it
            // running.
            PatientSessionTimer.ResetTimer();
            this._prescriptionDetailShowing = false;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // While a detail page is shown the timer keeps running, because that page received the
            // same instance.
            if (PrescriptionDetailShowing == false)
            {
                PatientSessionTimer.StopTimer();
            }
            base.OnDisappearing();
        }

        protected void OnScroll(object sender, ScrolledEventArgs e)
        {
            // Limits resets to at most one per second. For scroll events at 0, 200 and 900 ms,
            // only the first resets the timer. The flag clears about 1000 ms later on a pool
            // thread, so an event at 1100 ms resets the timer again.
            if (_resetTimerCalled == false)
            {
                _resetTimerCalled = true;
                Task.Run(() =>
                {
                    PatientSessionTimer.ResetTimer();
                    System.Threading.Thread.Sleep(1000);
                    _resetTimerCalled = false;
                });
            }
        }

        private void RxListButtonClicked()
        {
            PrescriptionsViewContainer.Content = PrescriptionsView;
            // The scroll is not awaited, so HideRefillButtons runs right away.
            PrescriptionsViewContainer.ScrollToAsync(PrescriptionsViewContainer,
                ScrollToPosition.Start, false);
            // Switching tabs drops any refill selection and hides the bar.
            HideRefillButtons();
        }

        private async void HistoryButtonClicked()
        {
            PrescriptionsViewContainer.Content = HistoryView;
            await PrescriptionsViewContainer.ScrollToAsync(PrescriptionsViewContainer, ScrollToPosition.Start, false);
            HideRefillButtons();
        }

        private Command PrescriptionItemCommand
        {
            get
            {
                // A new Command is created on each read; its parameter must be a PatientProfile or
                // the cast throws.
                return new Command((obj) =>
                {
                    // Set before navigating so OnDisappearing leaves the timer running for the
                    // detail page.
                    this._prescriptionDetailShowing = true;
                    NavController.SwitchPage(AccountController
                       .ShowPrescriptionDetail((PatientProfile)obj, Patient, PatientSessionTimer), true, 0);
                });
            }
        }
        
        public void RefillableClicked(Object source, EventArgs args)
        {
            // With no refillable items there is nothing to count, so the bar is only hidden.
            if (RefillableItem.Count == 0)
            {
                HideRefillButtons();
                PatientSessionTimer.ResetTimer();
                return;
            }

            // Example: three refillable items with two checked gives 2. That value is formatted
            // into the right button text before the bar slides in.
            AmountRefillSelected = RefillableItem.Count(x => x.RefillCheckBox.Checked);

            if (this.AmountRefillSelected > 0)
            {
                this.RefillButtons.RightButton.Text = string.Format(AppResources.Get("Prescriptions_Refill"), AmountRefillSelected);
                ShowRefillButtons();
            }
            else
            {
                HideRefillButtons();
            }
            PatientSessionTimer.ResetTimer();
        }

        private async void StartBatchRefill()
        {
            await ShowActivityIndicator(async () =>
            {               
                // Only checked items are sent, in list order.
                var refillBatch = RefillableItem.Where(x => x.RefillCheckBox.Checked).Select(x => x.Prescription).ToList();
                if (refillBatch.Count > 0)
                {
                    // The first item's facility is the reference, and any other value marks a
                    // mixed batch; for example, facilities A, A, B set the flag at the third item.
                    // With an empty batch the whole block does nothing.
                    string facilityId = refillBatch[0].facilityID;
                    bool isDifferentFacility = false;
                    foreach (var profile in refillBatch)
                    {
                        if (profile.facilityID != facilityId)
                        {
                            isDifferentFacility = true;
                            break;
                        }
                    }

                    // Mixed facilities prompt only when internal transfers are enabled; otherwise
                    // they fall to the branch that passes false.
                    if (isDifferentFacility && AppConfigs.EnableInternalTransfers)
                    {
                        var yes = await ShowDialog(AppResources.Get("PrescriptionDetail_InternalTransferTitle"),
                            AppResources.Get("PrescriptionDetail_InternalTransferPrompt"), "Continue", "Cancel");
                        if (yes)
                        {
                            // True is passed only after the user confirms the transfer prompt.
                            NavController.SwitchPage(await AccountController
                                .StartBatchRefill(refillBatch, Patient, true), true, 1);
                        }
                        else
                        {
                            // On cancel nothing is sent, and the timer stopped by the refill
                            // button runs again.
                            PatientSessionTimer.ResetTimer();
                            return;
                        }
                    }
                    else
                    {
                        NavController.SwitchPage(await AccountController.StartBatchRefill(refillBatch, Patient, false), true, 1);
                    }
                }
            }, AppResources.Get("Prescriptions_AlertTitle"), false);
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            // The timer is stopped before leaving in both branches.
            PatientSessionTimer.StopTimer();
            // With one patient per account the flow goes straight home; otherwise it returns to
            // the page built by AccountController.Validate(false).
            if (Features.IsOnePatientPerAccount)
            {
                await ShowActivityIndicator(async () =>
                {
                    NavController.GoHome();
                });
            }
            else
            {
                await ShowActivityIndicator(async () =>
                {
                    NavController.SwitchPage(await AccountController.Validate(false), false, 1);
                });
            }

            return true;
        }

        private void LoadPrescriptionsView()
        {
            // Groups are added in a fixed order: ready for pickup, in progress, ready for refill,
            // then filled. An empty group gets no title and no items.
            PrescriptionsView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill
            };

            if (Prescriptions.ReadyPickup.Count > 0)
            {
                PrescriptionsView.Children.Add(
                    new PrescriptionTitle
                    {
                        Text = AppResources.Get("Prescriptions_ReadyPickup"),
                        ViewBackgroundColor = (Color)Application.Current.Resources["PrescriptionReadyPickupBackgroundColor"]
                    });
                SetupPrescriptionsGroup(false, Prescriptions.ReadyPickup);
            }
            if (Prescriptions.InProgress.Count > 0)
            {
                PrescriptionsView.Children.Add(
                    new PrescriptionTitle
                    {
                        Text = AppResources.Get("Prescriptions_InProgress"),
                        ViewBackgroundColor = (Color)Application.Current.Resources["PrescriptionInProgressBackgroundColor"]
                    });
                SetupPrescriptionsGroup(false, Prescriptions.InProgress);
            }
            if (Prescriptions.ReadyRefill.Count > 0)
            {
                PrescriptionsView.Children.Add(
                    new PrescriptionTitle
                    {
                        Text = AppResources.Get("Prescriptions_ReadyRefill"),
                        ViewBackgroundColor = (Color)Application.Current.Resources["PrescriptionReadyRefillBackgroundColor"]
                    });
                // Ready-for-refill items are always refillable, while filled ones are refillable
                // only when AppConfigs.IsPrescriptionsFilledRefillable is set.
                SetupPrescriptionsGroup(true, Prescriptions.ReadyRefill);
            }
            if (Prescriptions.Filled.Count > 0)
            {
                PrescriptionsView.Children.Add(
                    new PrescriptionTitle
                    {
                        Text = AppResources.Get("Prescriptions_Filled"),
                        ViewBackgroundColor = (Color)Application.Current.Resources["PrescriptionFilledBackgroundColor"]
                    });
                SetupPrescriptionsGroup(AppConfigs.IsPrescriptionsFilledRefillable, Prescriptions.Filled);
            }
        }

        /// <summary>
        /// Appends one group's items to PrescriptionsView, preceded by an instruction label when
        /// the group is refillable and followed by a SpaceSeparator.
        /// </summary>
        private void SetupPrescriptionsGroup(bool isRefillable, List<PatientProfile> prescriptions)
        {
            if (isRefillable)
            {
                PrescriptionsView.Children.Add(new Label
                {
                    Text = AppResources.Get("Prescriptions_RefillInstruction"),
                    Style = (Style)Application.Current.Resources["PrescriptionLabelStyle"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = 5
                });
            }
            
            foreach (PatientProfile prescription in prescriptions)
            {
                var item = new PrescriptionItem(prescription);
                // Each item gets its own Command instance from the property getter.
                item.ClickCommand = PrescriptionItemCommand;
                item.IsRefillable = isRefillable;
                if (isRefillable)
                {
                    // Only refillable items are tracked and wired to the checkbox handler.
                    RefillableItem.Add(item);
                    item.RefillCheckBox.ValueChanged += async (source, args) =>
                    {
                        // check if autorefill
                        if (prescription.isAutofill == 1 && item.RefillCheckBox.Checked)
                        {
                            // Checking an autofill prescription asks for confirmation; declining
                            // flips the box back instead of counting it.
                            var chk = await ShowDialog(null, AppResources.Get("PrescriptionDetail_RefillAutofill"),
                            null, null, TextAlignment.Center);
                            if(chk == true)
                                RefillableClicked(source,args);
                            else
                                item.RefillCheckBox.Checked = !item.RefillCheckBox.Checked;
                        }
                        else
                        {
                            RefillableClicked(source, args);
                        }
                    };
                }
                PrescriptionsView.Children.Add(item);
            }
            PrescriptionsView.Children.Add(new SpaceSeparator());
        }

        private void LoadRefillButtons()
        {
            RefillButtons = new BottomButtonsView(RefillButtonsInfo);
            // Inserted at index 3 of Wrapper, so Wrapper must already have at least three
            // children.
            this.Wrapper.Children.Insert(3,RefillButtons);

            // Setup refill buttons
            AbsoluteLayout.SetLayoutFlags(RefillButtons, AbsoluteLayoutFlags.None);
            // Pinned to the screen bottom in absolute units. With Screen.Height 800 and ViewHeight
            // 60, the bar sits at y 740, 60 high and full width.
            AbsoluteLayout.SetLayoutBounds(
                RefillButtons,
                new Rectangle(0, Screen.Height - RefillButtons.ViewHeight,
                                Screen.Width, RefillButtons.ViewHeight)
            );
            // Hidden at start; ShowRefillButtons reveals it once a box is checked.
            RefillButtons.IsVisible = false;

            RefillButtons.LeftButtonClicked += (source, args) =>
            {
                HideRefillButtons();
                PatientSessionTimer.ResetTimer();
            };

            RefillButtons.RightButtonClicked += (source, args) =>
            {
                // The timer is stopped while the refill runs; cancelling the transfer prompt
                // restarts it.
                PatientSessionTimer.StopTimer();
                StartBatchRefill();
            };
        }

        private async void ShowRefillButtons()
        {
            if (RefillButtons != null && RefillButtons.IsVisible == false)
            {
                // Starts one bar height below its slot and slides up over 300 ms. The visibility
                // check keeps repeated calls from replaying the animation.
                RefillButtons.TranslationY = RefillButtons.ViewHeight;
                RefillButtons.IsVisible = true;
                await RefillButtons.TranslateTo(0, 0, 300, Easing.SinInOut);
            }
        }

        private async void HideRefillButtons()
        {
            // Clears each checked box so a hidden bar leaves no selection behind; boxes already
            // clear are not written.
            foreach (PrescriptionItem item in RefillableItem)
            {
                if (item.RefillCheckBox.Checked)
                {
                    item.RefillCheckBox.Checked = false;
                }
            }

            if (RefillButtons != null && RefillButtons.IsVisible)
            {
                await RefillButtons.TranslateTo(0, RefillButtons.ViewHeight, 300, Easing.SinInOut);
                RefillButtons.IsVisible = false;
                // Resetting TranslationY after hiding leaves the bar in place for
                // ShowRefillButtons to offset again.
                RefillButtons.TranslationY = 0;
            }
        }

        private void LoadHistoryView()
        {
            HistoryView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill
            };

            // A null or empty history shows one message on the form background instead of rows.
            if (Prescriptions.History == null || Prescriptions.History.Count == 0)
            {
                Label noHistory = new Label();
                noHistory.Text = AppResources.Get("Prescriptions_NoHistory");
                noHistory.Margin = new Thickness(15);
                noHistory.HorizontalOptions = LayoutOptions.Center;
                noHistory.Style = (Style)Application.Current.Resources["BaseLabel"];
                HistoryView.BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"];

                HistoryView.Children.Add(noHistory);
                return;
            }

            // The light gray background shows through the spacing of 1 as one-unit lines between
            // history rows.
            HistoryView.BackgroundColor = Color.LightGray;
            HistoryView.Spacing = 1;
            foreach (PatientProfileHistory history in Prescriptions.History)
            {
                HistoryView.Children.Add(new PrescriptionHistoryItem(history));
            }
            // Closing one-unit strip in the form color after the last row.
            BoxView seperator = new BoxView();
            seperator.HeightRequest = 1;
            seperator.BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"];
            HistoryView.Children.Add(seperator);
        }
    }
}

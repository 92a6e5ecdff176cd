/*
 * Shows the outcome of a submitted refill batch, with one tappable row per prescription, and
 * offers a med-sync sign-up when the result's settings mark the patient eligible. The constructor
 * stores the refill model, the submitted batch info and the result, and reads the "medsync"
 * setting into MedSyncEligible. It then sets the page as the binding context and loads the XAML.
 * Tapping a row opens an alert with that prescription's detail. The med-sync button opens an info
 * dialog and, on acceptance, posts a lead for the batch ID, while OK and Back both return home.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.Controllers;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.RxWebApi;
using TorvaNia.Base.Models;

namespace TorvaNia.Base.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RefillResult : BasePage
	{
        public Models.RefillModel Data { get; set; }
        protected SubmitRefillInfo RefillInfo { get; set; }
        public TorvaNia.RxWebApi.RefillResultInfo RefillResults { get; set; }
        /// <summary>
        /// False unless a setting named "medsync" (matched case-insensitively via ToLower) converts
        /// to true; only the first matching setting is read.
        /// </summary>
        public bool MedSyncEligible { get; set; }

        public RefillResult (TorvaNia.Base.Models.RefillModel data, SubmitRefillInfo refillInfo, TorvaNia.RxWebApi.RefillResultInfo resultInfo)
		{
            this.Data = data;
            this.RefillInfo = refillInfo;
            this.RefillResults = resultInfo;
            this.MedSyncEligible = false;
            foreach (TorvaNia.RxWebApi.RefillSetting setting in this.RefillResults.Settings)
            {
                if (setting.vcKeyName.ToLower() == "medsync")
                {
                    MedSyncEligible = Services.SafeConvert.ToBool(setting.bIntValue);
                    // Breaking before the analytics call means the display event is logged only
                    // for eligible patients.
                    if (!MedSyncEligible)
                        break;

                    TorvaNia.Base.Services.Diagnostics.Analytics.LogInfo("Modal_medsync_display", "Patient eligible for Medsync");
                    break;
                }
            }

            // The binding context is set to this page before InitializeComponent loads the XAML.
            base.Content.BindingContext = this;
            InitializeComponent();
            this.TitleBar.TitleBarText = AppResources.Get("RefillResult_Title");

            Analytics.LogInfo("Refill_success", "Refill success page reached");
            
        }

        /// <summary>
        /// Builds a new layout on every read. Spacing 1 over the separator-coloured background,
        /// with each row painted in the form background, shows as thin separator lines between
        /// rows.
        /// </summary>
        public StackLayout RxListView
        {
            get
            {
                StackLayout rxListLayout = new StackLayout()
                {
                    Spacing = 1,
                    BackgroundColor = (Color)Application.Current.Resources["FormSeparatorColor"],
                };

                //Add each Rx on the list
                foreach(RxSetInfo rx in RefillResults.RXResults)
                {
                    // Star widths 1 and 2 give the refill number one third of the row and the
                    // result message two thirds.
                    Grid grid = new Grid()
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) }
                        },
                        RowDefinitions =
                        {
                            new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                        },
                        BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
                        Padding = new Thickness(5, 15, 5, 10),
                    };

                    grid.Children.Add(new Label() { Text=rx.vcRefillNumber, Style = (Style)Application.Current.Resources ["BaseLabel"] }, 0, 0);

                    // An iIsRefillable of 0 counts as a failure and any other value as a success.
                    // This picks the label style here and the icon in ResultClicked.
                    var isFailure = rx.iIsRefillable == 0;
                    // The refill message is preferred, and the info message is the fallback when
                    // it is null or empty.
                    string resultMessage = rx.vcRXRefillMessage;
                    if (string.IsNullOrEmpty(resultMessage))
                        resultMessage = rx.vcRXInfoMessage;

                    grid.Children.Add(new Label() { 
                            Text = resultMessage, 
                            Style = 
                        (Style)Application.Current.Resources [isFailure ? "RefillResultFailLabelStyle" : "RefillResultSuccessLabelStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    }, 1, 0);


                    //Add click handler to display the result detail

                    var gesture = new TapGestureRecognizer();
                    // The handler captures this iteration's rx and isFailure, so each row reports
                    // its own prescription.
                    gesture.Tapped += (s, e) =>
                        {
                            ResultClicked(rx, isFailure);
                        };
                    grid.GestureRecognizers.Add(gesture);


                    rxListLayout.Children.Add(grid);
                }

                return rxListLayout;
            }
        }
            
        /// <summary>
        /// Uses the same fallback as the list, preferring the refill detail over the info detail.
        /// The alert title is the localized prefix followed by the refill number.
        /// </summary>
        private async void ResultClicked(RxSetInfo rx, bool isFailure)
        {
            string msg = rx.vcRXRefillDetail;
            if (string.IsNullOrEmpty(msg))
                msg = rx.vcRXInfoDetail;

            await this.ShowAlertWithIcon(
                AppResources.Get("RefillResult_AlertPrefix")+rx.vcRefillNumber, 
                msg, 
                isFailure ? TorvaNia.Base.Services.Images.AutoRefillNotReady : TorvaNia.Base.Services.Images.AutoRefillReady, 
                null);
        }




        /// <summary>
        /// The OK button leaves the result page by returning to the home page.
        /// </summary>
        void Ok_Clicked (object sender, EventArgs e)
        {
            NavController.GoHome();
        }

        /// <summary>
        /// Three body paragraphs separated by empty labels acting as blank lines, wrapped in a
        /// ScrollView so long text fits the dialog. A new view is built on each read.
        /// </summary>
        public ScrollView MsInfoView
        {
            get
            {
                var msInfo = new StackLayout ()
                {
                    Children = 
                    { 
                        new Label(){Text=AppResources.Get("MedSyncInfo_Body1")}, 
                        new Label(){Text=""}, 
                        new Label(){Text=AppResources.Get("MedSyncInfo_Body2")}, 
                        new Label(){Text=""}, 
                        new Label(){Text=AppResources.Get("MedSyncInfo_Body3")}, 
                        new Label(){Text=""}, 
                    }     
                };

                var scrollInfo = new ScrollView() { Content = msInfo };
                return scrollInfo;    
            }
        }

        async void MedSync_Clicked (object sender, EventArgs e)
        {
            // The dialog and the lead post both run inside the activity indicator.
            await ShowActivityIndicator(async () =>
                {
                    bool proceed = await ShowDialog(AppResources.Get("MedSyncInfo_Title"), MsInfoView,
                        AppResources.Get("MedSyncInfo_Yes"), AppResources.Get("MedSyncInfo_Cancel"));
                    if (proceed)
                    {
                        Analytics.LogInfo("Modal_medsync_yes", "Medsync Interest Clicked");
                        // A null or empty result means the lead was posted and the user stays on
                        // this page. A non-empty one is shown as an alert, then the app navigates
                        // home.
                        var errorMsg = await RefillController.MedSyncPostLead(this.RefillInfo.iBatchID);
                        if (! string.IsNullOrEmpty(errorMsg))
                        {
                            await ShowAlert (AppResources.Get ("MedSyncInfo_Title"), errorMsg);
                            NavController.GoHome ();
                        }
                        return;
                    }

                    // Reached only on cancel, because the accepted branch returns above.
                    Analytics.LogInfo("Modal_medsync_no", "Medsync Interest canceled");

                });

        }

        /// <summary>
        /// Back always navigates home and returns true. The awaited Task.FromResult only gives the
        /// async lambda something to await.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync ()
        {
            await ShowActivityIndicator (async () => {
                NavController.GoHome ();
                await Task.FromResult (true);
            });
            return true;
        }

    }
}

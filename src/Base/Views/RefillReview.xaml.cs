/*
 * Review step of a refill request: it shows the collected refill data and lets the user jump back
 * to edit contact details, prescription numbers or pickup time, open autofill, continue, cancel or
 * go back. Each edit handler clears one IsFinished flag plus IsFinishedReview on the shared Data.
 * It then asks RefillController.GetNextPage which page comes next and hands that page to
 * NavController.SwitchPage. Continue instead sets IsFinishedReview to true. The navigation work
 * runs inside ShowActivityIndicator, and the two view properties build new controls on every read.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;

using AppResources = TorvaNia.Base.i18n.AppResources;

namespace TorvaNia.Base.Views
{
    public partial class RefillReview : BasePage
    {
        public RefillModel Data { get; set; }

        /// <summary>
        /// The constructor sets this only when the pickup-time feature is enabled and the refill is
        /// not treated as a transfer; with the feature on and bTreatAsTransfer true it is false.
        /// </summary>
        public bool DisplayRefillPickupTime { get; set; }

        /// <summary>
        /// Passed to RefillController.BackBtnClicked so the controller knows the back action came
        /// from the review step.
        /// </summary>
        private RefillPages PageID = RefillPages.Review;

        public RefillReview(RefillModel data)
        {
            Data = data;
            DisplayRefillPickupTime = Features.IsEnableRefillPickupTime && !Data.bTreatAsTransfer;

            Content.BindingContext = this;

            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("RefillReview_Title");
        }

        /// <summary>
        /// Returns a newly built scroll view on each read, with one row per entry in
        /// Data.RxNumbers. If RxNumbers is null, the foreach throws.
        /// </summary>
        public ScrollView RxListView
        {
            get
            {
                // Spacing 1 over a separator-coloured background, with rows painted in the form
                // colour, makes each 1-unit gap show as a divider line between rows.
                var stackLayout = new StackLayout
                {
                    Spacing = 1,
                    BackgroundColor = (Color)Application.Current.Resources["FormSeparatorColor"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                };

                foreach (var rxNumber in Data.RxNumbers)
                {
                    var grid = new Grid()
                    {
                        ColumnDefinitions =
                        {
                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                        },
                        BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
                        Padding = 10
                    };

                    // Column 0
                    {
                        var label = new Label()
                        {
                            Text = rxNumber.RxNumber,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.Start,
                            Style = (Style)Application.Current.Resources["BaseLabel"]
                        };
                        grid.Children.Add(label);
                    }

                    stackLayout.Children.Add(grid);
                }

                // Adds a 1-unit strip after the last row, so a divider also appears below the
                // final prescription. With no RxNumbers, this strip is the only child.
                var boxView = new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
                };
                stackLayout.Children.Add(boxView);

                return new ScrollView
                {
                    Content = stackLayout
                };
            }
        }

        /// <summary>
        /// Stacks the edit icon above the localized "Edit" label inside a fixed 50 by 44 container.
        /// </summary>
        public StackLayout EditButtonLayout
        {
            get
            {
                StackLayout containerStackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HeightRequest = 50,
                    WidthRequest = 44
                };

                StackLayout editStackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };

                //             -- << EditButton >> --               //
                var EditImage = new Image
                {
                    Source = Images.Edit,
                    HeightRequest = 20,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                };

                //             -- << EditButton >> --               //
                var EditLabel = new Label
                {
                    Text = AppResources.Get("Btn_Edit"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Style = (Style)Application.Current.Resources["EditInfo"],
                };

                containerStackLayout.Children.Add(editStackLayout);
                editStackLayout.Children.Add(EditImage);
                editStackLayout.Children.Add(EditLabel);

                // Name and help text both use the label text, and the container is placed in the
                // accessibility tree, so a screen reader announces the whole button as a single
                // element.
                containerStackLayout.SetValue(AutomationProperties.NameProperty, EditLabel.Text);
                containerStackLayout.SetValue(AutomationProperties.HelpTextProperty, EditLabel.Text);
                containerStackLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

                return containerStackLayout;
            }
        }

        /// <summary>
        /// Clearing IsFinishedContact together with IsFinishedReview leaves the contact step
        /// unfinished, and GetNextPage decides the destination from those flags.
        /// </summary>
        async void ContactInfoReview_Clicked(object s, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                Data.IsFinishedContact = false;
                Data.IsFinishedReview = false;

                NavController.SwitchPage(
                    await RefillController
                    .GetNextPage(
                        Data
                    ), false, 1
                );
            }, AppResources.Get("RefillReview_RxLabel")
            );
        }

        /// <summary>
        /// Same pattern as the contact edit, but it clears IsFinishedRxNumber so the
        /// prescription-number step is the unfinished one.
        /// </summary>
        async void RxReview_Clicked(object s, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                Data.IsFinishedRxNumber = false;
                Data.IsFinishedReview = false;

                NavController.SwitchPage(
                    await RefillController
                    .GetNextPage(
                        Data
                    ),
                    false, 1
                );
            },
            AppResources.Get("RefillReview_RxLabel")
            );
        }

        /// <summary>
        /// Shows the prescription list in a dialog. A true result starts RxReview_Clicked with null
        /// arguments, which that handler never reads, and this method does not await it.
        /// </summary>
        async void RxButton_Clicked(object sender, EventArgs e)
        {
            var result = await ShowDialog(
                AppResources.Get("RefillReview_RxLabel"),
                RxListView,
                AppResources.Get("Btn_Edit"),
                AppResources.Get("Btn_Cancel")
            );

            if (result)
                RxReview_Clicked(null, null);
        }

        /// <summary>
        /// Sets ShowAutofill but leaves every IsFinished flag unchanged, and passes no message to
        /// ShowActivityIndicator.
        /// </summary>
        async void AutofillClicked(object s, EventArgs e)
            => await ShowActivityIndicator(
                async () =>
                {
                    Data.ShowAutofill = true;

                    NavController.SwitchPage(
                        await RefillController.GetNextPage(
                            Data
                        ),
                        false, 1
                    );
                }
            );

        /// <summary>
        /// Clears IsFinishedPickupTime and IsFinishedReview so the next page is chosen with pickup
        /// time marked unfinished.
        /// </summary>
        async void PickupReview_Clicked(object s, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                Data.IsFinishedPickupTime = false;
                Data.IsFinishedReview = false;

                NavController.SwitchPage(
                    await RefillController
                    .GetNextPage(
                        Data
                    ),
                    false, 1
                );
            },
            AppResources.Get("RefillReview_PickupLabel")
            );
        }

        /// <summary>
        /// ManageRating runs before the activity indicator appears. This is the only handler here
        /// that marks the review finished, and it passes true as SwitchPage's second argument where
        /// the edit handlers pass false.
        /// </summary>
        async void Continue_Clicked(object sender, EventArgs e)
        {
            RateApp.ManageRating();

            await ShowActivityIndicator(async () =>
            {
                Data.IsFinishedReview = true;

                NavController.SwitchPage(
                    await RefillController
                    .GetNextPage(
                        Data
                    ),
                    true, 1
                );
            }, AppResources.Get("RefillReview_AlertTitle")
            );
        }
        /// <summary>
        /// Navigates home without awaiting anything and without changing Data.
        /// </summary>
        void Cancel_Clicked(object sender, EventArgs e) => NavController.GoHome();

        /// <summary>
        /// Hands the back action to RefillController with this page's ID and the current data. It
        /// returns true once the indicator's work has completed.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(
                async () =>
                {
                    await RefillController.BackBtnClicked(PageID, Data);
                }
            );

            return true;
        }
    }
}

/*
 * Finds stores either from the device's current location or from a typed zip code, then passes the
 * resulting list to the store locator controller for display. The constructor chooses the title
 * and prompt text from the process recorded in the shared locator model, builds the
 * current-location row in code, and sets the zip prompt. Both search actions run inside
 * ShowActivityIndicator, set the model's bGotAddress flag, store the fetched list on the model and
 * switch page. Cancel and back hand the same model to the controller.
 */
using System;
using TorvaNia.RxWebApi;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using System.Threading.Tasks;
using Xamarin.Forms;
using Position = Plugin.Geolocator.Abstractions.Position;
using LocatorModel = TorvaNia.Base.Models.StoreLocatorModel;
using Xamarin.Forms.Maps;

namespace TorvaNia.Base.Views {
    public partial class StoreSearch : BasePage {
        /// <summary>
        /// Passed to the controller's back handler together with the model.
        /// </summary>
        StoreLocatorPages PageID;

        /// <summary>
        /// Model shared with the controller across pages; this page writes bGotAddress and
        /// currentStoreList onto it before navigating.
        /// </summary>
        LocatorModel Data;
        Geocoder geoCoder;

        public StoreSearch(StoreLocatorModel data) {
            InitializeComponent();
            Data = data;
            geoCoder = new Geocoder();
            // Must run before the next three lines, because title and both instruction fields are
            // null until SetupStrings assigns them.
            SetupStrings();
            TitleBar.TitleBarText = title;
            LoadCurrentLocationView(currentInstruction);
            LoadAddressSearchView(zipInstruction);
            // The returned task is neither awaited nor stored, so the constructor does not wait
            // for it and its result is discarded here.
            Plugin.Geolocator.CrossGeolocator.Current.GetLastKnownLocationAsync();
        }
        string currentInstruction;
        string zipInstruction;
        string title;
        void SetupStrings() {

            // Refill and Transfer get their own literal titles and resource keys; every other
            // process value falls through to the generic Store Locator strings.
            switch (Data.Process) {
                case MainProcesses.Refill:
                    title = "Refill Rx";
                    currentInstruction = AppResources.Get("StoreSearch_CurrentLocationPrompt_Refills");
                    zipInstruction = AppResources.Get("StoreSearch_ZipcodePrompt_Refills");
                    break;
                case MainProcesses.Transfer:
                    title = "Transfer Rx";
                    currentInstruction = AppResources.Get("StoreSearch_CurrentLocationPrompt_Transfers");
                    zipInstruction = AppResources.Get("StoreSearch_ZipcodePrompt_Transfers");
                    break;
                default:
                    title = "Store Locator";
                    currentInstruction = AppResources.Get("StoreSearch_CurrentLocationPrompt");
                    zipInstruction = AppResources.Get("StoreSearch_ZipcodePrompt");
                    break;
            }
        }

        public void LoadCurrentLocationView(string instructionText = null) {
            var prompt = new Label() {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"]
            };
            // A null or empty instruction falls back to the same generic key the default branch of
            // SetupStrings uses.
            if(string.IsNullOrEmpty(instructionText)) {
                prompt.Text = AppResources.Get("StoreSearch_CurrentLocationPrompt");
            } else {
                prompt.Text = instructionText;
            }
            CurrentLocationView.Children.Add(prompt);

            // The recognizer is attached to the whole outer stack in GetCurrentLocationView, so
            // tapping anywhere in the row, separators included, calls CurrentLocationClicked.
            var tappedGesture = new TapGestureRecognizer();
            tappedGesture.Tapped += 
                (s, e) => {
                    CurrentLocationClicked();
            };
            CurrentLocationView.Children.Add(GetCurrentLocationView(tappedGesture));
        }

        public StackLayout GetCurrentLocationView(TapGestureRecognizer tappedGesture) {
            // Fixed 40-unit columns hold the icon and arrow, and the star column takes the rest;
            // in a 360-wide frame the label column gets 360 - 40 - 40 = 280. The single row is 30
            // high.
            var contentFrame = new Grid {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(40, GridUnitType.Absolute)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(40, GridUnitType.Absolute)}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(30, GridUnitType.Absolute)},
                },
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["FormBackgroundColor"],

            };
            var image = new Image
            {
                Source = Images.CurrentLocation,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 0, 0, 0)
            };
            contentFrame.Children.Add(image, 0, 0);
            var label = new Label
            {
                Text = AppResources.Get("StoreSearch_CurrentLocationButtonLabel"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Xamarin.Forms.Application.Current.Resources ["CurrentLocationLabelStyle"]
            };
            contentFrame.Children.Add(label, 1, 0);
            var arrow = new Image
            {
                Source = Images.ArrowRight,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 15, 0)
            };
            contentFrame.Children.Add(arrow, 2, 0);

            // The row is wrapped between two 1-high separator stacks, with 20 units of spacing
            // between each child.
            var parentStackLayout = new StackLayout
            {
                Children =
                {
                    new StackLayout {HeightRequest = 1, BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["FormSeparator"]},
                    contentFrame,
                    new StackLayout {HeightRequest = 1, BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["FormSeparator"]},
                },
                Spacing = 20,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            parentStackLayout.GestureRecognizers.Add(tappedGesture);
            // Name and help text carry the same label text, and the stack is placed in the
            // accessibility tree, so screen readers treat the composite row as one element.
            parentStackLayout.SetValue(AutomationProperties.HelpTextProperty, AppResources.Get("StoreSearch_CurrentLocationButtonLabel"));
            parentStackLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            parentStackLayout.SetValue(AutomationProperties.NameProperty, AppResources.Get("StoreSearch_CurrentLocationButtonLabel"));

            return parentStackLayout;
        }

        public void LoadAddressSearchView(string instructionText=null)
        {
            // Applies the same null-or-empty fallback as LoadCurrentLocationView, using the
            // generic zip prompt key.
            ZipcodePrompt.Text = !string.IsNullOrEmpty(instructionText) ? instructionText : AppResources.Get ("StoreSearch_ZipcodePrompt");
        }

        public async void CurrentLocationClicked()
        {
            await ShowActivityIndicator(async () => {
                // The flag is set before the fetch, so it stays true even if the lookup throws.
                Data.bGotAddress = true;
                Data.currentStoreList = await StoreLocatorController.GetStoresByCurrentLocation();
                NavController.SwitchPage(StoreLocatorController.ShowStoreList(Data), true, 1);
            });
        }

        async void Continue_Clicked(object sender, EventArgs e) {
            await ShowActivityIndicator(async () => {
                Data.bGotAddress = true;
                // Null text is validated as an empty string. On failure the thrown UserException
                // ends the lambda before any fetch or navigation, but bGotAddress has already been
                // set to true.
                if (!Validator.Instance.ZipCode.IsValid(ZipcodeTextBox.Text ?? "")) {
                    throw new UserException(AppResources.Get("StoreSearch_AlertTitle"), AppResources.Get("Label_InvalidZipCode"));
                }
                Data.currentStoreList = await StoreLocatorController.GetStoresByZip(ZipcodeTextBox.Text);
                NavController.SwitchPage(StoreLocatorController.ShowStoreList(Data), true, 1);
            });
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Cancellation is handled entirely by the controller, which receives the model.
                await StoreLocatorController.CancelStoreSearchClicked(Data);
            });
        }

        protected override async Task<bool> OnBackActionAsync() {
            await ShowActivityIndicator(async () => {
                await StoreLocatorController.BackBtnClicked(PageID, Data); 
            });
            // Reports the back action as handled once the controller's handler has finished,
            // whatever that handler did.
            return true;   
        }        
    }
}

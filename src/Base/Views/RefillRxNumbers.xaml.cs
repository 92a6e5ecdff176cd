/*
 * Lets the user enter Rx numbers for a refill, either by typing into a column of RxTextBox entries
 * or by scanning a barcode. Scanning uses IScannerRx when AppConfigs.IsUsingScandit is set and a
 * pushed ZXing page otherwise. Typed and scanned values both go through
 * RefillController.ParseRxNumber and a duplicate check over every box. An accepted value then
 * makes CheckAddNewRxTextBox append a fresh empty box. The boxes sit in RxNumbersContainer ahead
 * of one trailing child, and which box to fill or reveal is worked out by counting children.
 * Continue copies the non-empty boxes into Data.RxNumbers and asks RefillController for the next
 * page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorvaNia.Base.BarcodeScanner;
using TorvaNia.Base.BarcodeScannerRx;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.UIControls;
using TorvaNia.Configs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillRxNumbers : BasePage
    {
        /// <summary>
        /// Android-only memory of the last box and text that went through CheckForDuplicatesManual.
        /// A second completion with the same box and text is swallowed, and both fields are
        /// cleared.
        /// </summary>
        private RxTextBox LastDupTextBox = null;
        private string LastDupTextValue = null;

        public RefillModel Data { get; set; }

        /// <summary>
        /// Walks every child and keeps the last one whose type is exactly RxTextBox, so subclasses
        /// are skipped. Returns null when the container holds no boxes at all.
        /// </summary>
        private RxTextBox lastRx
        {
            get
            {
                RxTextBox textBox = null;
                foreach (var child in RxNumbersContainer.Children)
                {
                    if (child.GetType() == typeof(RxTextBox))
                    {
                        textBox = (RxTextBox)child;
                    }
                }
                return textBox;
            }
        }

        private RefillPages PageID = RefillPages.RxNumbers;

        public RefillRxNumbers(RefillModel data)
        {
            Data = data;
            Content.BindingContext = this;
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("RefillRx_Title");

            LoadRxNumbersView();

            // After any removal, the last remaining box is shown and enabled again. For example, a
            // spare box that was added hidden at the limit becomes usable once a child goes away.
            RxNumbersContainer.ChildRemoved += (s, e) =>
            {
                lastRx.IsVisible = true;
                lastRx.IsEnabled = true;
            };
        }

        public Command ScannerClicked
        {
            get
            {
                // A new Command is built each time the property is read. Its action picks the
                // scanner from the configuration at the moment of the click.
                return new Command(() =>
                {
                    if (AppConfigs.IsUsingScandit)
                    {
                        IScannerRx client = DependencyService.Get<IScannerRx>(DependencyFetchTarget.GlobalInstance);
                        // The scan screen (ScanRxActivity) reads the licence key and settings that
                        // Initialize sets, so they are given before every start.
                        client.Initialize(AppConfigs.ScanditAppKey, AppConfigs.ScanditSymbologies, AppConfigs.ScanditSymbolCounts);
                        // Subscribed on every click; OnScanCompleted unsubscribes on its first
                        // call, so handlers do not pile up across repeated scans.
                        client.ScanCompleted += OnScanCompleted;
                        client.StartScan(this, "BarcodeScanner_Title", "BarcodeScanner_Instruction");
                    }
                    else
                    {
                        // The ZXing view decodes only these five barcode formats.
                        var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
                        var formats = new List<ZXing.BarcodeFormat>();
                        formats.Add(ZXing.BarcodeFormat.CODE_39);
                        formats.Add(ZXing.BarcodeFormat.CODE_93);
                        formats.Add(ZXing.BarcodeFormat.CODE_128);
                        formats.Add(ZXing.BarcodeFormat.EAN_13);
                        formats.Add(ZXing.BarcodeFormat.QR_CODE);
                        options.PossibleFormats = formats;

                        var zxing = new ZXing.Net.Mobile.Forms.ZXingScannerView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Options = options
                        };

                        zxing.OnScanResult += (ZXing.Result result) =>
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Frames read before this runs queue more of these actions; only
                                // the first, which stops analysis, parses and pops the page.
                                if (!zxing.IsAnalyzing) return;
                                zxing.IsAnalyzing = false;
                                var parsedBarcodeValue = string.Empty;
                                try
                                {
                                    parsedBarcodeValue = await RefillController.ParseRxNumber(result.Text);
                                    Analytics.LogInfo("Barcode success", "RefillNum");
                                    // The scanner page is popped before inserting, so the
                                    // duplicate alert and the new text show up on this page.
                                    await Navigation.PopAsync();
                                    await InsertScannedRxNumber(parsedBarcodeValue);
                                }
                                catch (UserException uex)
                                {
                                    Analytics.LogException(uex, "RefillNum_failed_barcode_parse");
                                    var textAlignment = TextAlignment.Center;
                                    // Maps the exception's number to an alignment: -1 gives Start
                                    // and 1 gives End. Zero, or any other value, leaves Center.
                                    switch (uex.TextAlignment)
                                    {
                                        case -1:
                                            textAlignment = TextAlignment.Start;
                                            break;
                                        case 0:
                                            textAlignment = TextAlignment.Center;
                                            break;
                                        case 1:
                                            textAlignment = TextAlignment.End;
                                            break;
                                    }
                                    await Navigation.PopAsync();
                                    await ShowAlertAsync(uex.Title, uex.Message, "OK", textAlignment);
                                }
                            });

                        // The push is not awaited; results arrive later through OnScanResult.
                        Navigation.PushAsync(new ZxingScannerPage(zxing, "BarcodeScanner_Title", "BarcodeScanner_Instruction"));
                    }
                });
            }
        }

        /// <summary>
        /// Handles the Scandit result. A cancelled scan does nothing, and only a UserException from
        /// parsing is turned into an alert.
        /// </summary>
        private async void OnScanCompleted(object source, EventArgs args)
        {
            IScannerRx client = DependencyService.Get<IScannerRx>(DependencyFetchTarget.GlobalInstance);
            client.ScanCompleted -= OnScanCompleted;

            // The cast assumes the client raises ScanCompleted with a ScannerResult.
            var result = (ScannerResult)args;
            var barcodeValue = result.Barcode;
            if (!result.IsCancel)
            {
                string parsedBarcodeValue;
                try
                {
                    parsedBarcodeValue = await RefillController.ParseRxNumber(barcodeValue);
                    Analytics.LogInfo("Barcode success", "RefillNum");

                    // The insert is queued on the main thread so the text box changes happen
                    // there, whatever thread raised the event.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await InsertScannedRxNumber(parsedBarcodeValue);
                    });
                }
                catch (UserException uex)
                {
                    Analytics.LogException(uex, "RefillNum_failed_barcode_parse");
                    var textAlignment = TextAlignment.Center;
                    switch (uex.TextAlignment)
                    {
                        case -1:
                            textAlignment = TextAlignment.Start;
                            break;
                        case 0:
                            textAlignment = TextAlignment.Center;
                            break;
                        case 1:
                            textAlignment = TextAlignment.End;
                            break;
                    }
                    await ShowAlertAsync(uex.Title, uex.Message, "OK", textAlignment);
                }
            }
        }

        /// <summary>
        /// Writes a parsed value into the box chosen by LastRxTextBox, overwriting its text, unless
        /// the value is already listed. It then lets CheckAddNewRxTextBox append an empty box,
        /// because that box now has text.
        /// </summary>
        private async Task InsertScannedRxNumber(string parsedBarcodeValue)
        {
            if (!await CheckForDuplicatesScanner(parsedBarcodeValue))
            {
                LastRxTextBox.Text = parsedBarcodeValue;
                LastRxTextBox.RxEntryMethod = (int)RxEntryMethod.Scanned;
                CheckAddNewRxTextBox();
            }
        }

        /// <summary>
        /// Collects the distinct non-empty box texts and reports true, after an alert, when the
        /// scanned value is among them. For example, boxes "123" and "" with a scan of "123" give
        /// true, and nothing is written.
        /// </summary>
        private async Task<bool> CheckForDuplicatesScanner(string sBarcodeValue)
        {
            var rxNumbers = new List<string>();

            foreach (var child in RxNumbersContainer.Children)
            {
                if (child.GetType() == typeof(RxTextBox))
                {
                    var textBox = (RxTextBox)child;
                    if (!string.IsNullOrEmpty(textBox.Text))
                    {
                        if (!rxNumbers.Contains(textBox.Text))
                        {
                            rxNumbers.Add(textBox.Text);
                        }
                    }
                }
            }
            if (rxNumbers.Contains(sBarcodeValue))
            {
                await ShowAlertAsync(AppResources.Get("RefillNumbers_AlertTitle"), string.Format("The rx# {0} is already in the list.", sBarcodeValue));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bound text for the instructions; it switches to the no-scanner wording when
        /// AppConfigs.BarcodeScannerEnabled is off.
        /// </summary>
        public string RefillRx_Instruction1
        {
            get
            {
                if (AppConfigs.BarcodeScannerEnabled)
                    return AppResources.Get("RefillRx_Instruction1");
                else
                    return AppResources.Get("RefillRx_Instruction1NoScanner");
            }
        }

        /// <summary>
        /// Rebuilds the boxes from Data, for example when returning to this page. Each saved number
        /// becomes a visible box, and only the first is marked required.
        /// </summary>
        private void LoadRxNumbersView()
        {
            if (Data.RxNumbers != null && Data.RxNumbers.Count > 0)
            {
                for (var i = 0; i < Data.RxNumbers.Count; i++)
                {
                    var rx = Data.RxNumbers[i];
                    AddNewRxTextBox(rx.RxNumber, true, i == 0, rx.RxEntryMethod, rx.vcCompanyStoreID);
                }

            }

            // An empty typed box is always appended, visible when fewer than 10 numbers were saved
            // and hidden otherwise. For example, 3 saved numbers give 3 filled boxes plus one
            // visible empty box, while 10 give a hidden eleventh.
            if (Data.RxNumbers == null || Data.RxNumbers.Count < 10)
                AddNewRxTextBox("", true, true, (int)RxEntryMethod.Typed);
            else
                AddNewRxTextBox("", false, true, (int)RxEntryMethod.Typed);
        }

        private void AddNewRxTextBox(string text, bool isVisible = true, bool required = false, int method = (int)RxEntryMethod.Typed, string vcCompanyStoreID = "")
        {
            var rxTextBox = new RxTextBox();
            rxTextBox.IsVisible = isVisible;
            // The new box takes the page's current IsEnabled, so boxes added while the page is
            // disabled start disabled.
            rxTextBox.IsEnabled = IsEnabled;
            rxTextBox.IsRequired = required;
            rxTextBox.Text = text;
            rxTextBox.RxEntryMethod = method;
            rxTextBox.CompanyStoreID = vcCompanyStoreID;
            rxTextBox.EntryTextCompleted += OnRxTextBoxCompleted;
            // Inserting at Count - 1 keeps the container's last child last. It needs at least one
            // child already present, since an index of -1 is out of range.
            RxNumbersContainer.Children.Insert(RxNumbersContainer.Children.Count - 1, rxTextBox);
        }

        /// <summary>
        /// Adds a box only when there is none, or when the last box already has text, so there is
        /// never more than one empty box at the end. With more than 10 children the new box is
        /// added hidden.
        /// </summary>
        private void CheckAddNewRxTextBox(string text = "")
        {
            if (lastRx == null || !string.IsNullOrEmpty(lastRx.Text))
            {
                if (RxNumbersContainer.Children.Count > 10)
                    AddNewRxTextBox(text, false);
                else
                    AddNewRxTextBox(text);
            }
        }

        /// <summary>
        /// Returns the non-empty boxes in screen order as RxNumberInfo, carrying each box's entry
        /// method and store ID.
        /// </summary>
        private List<RxNumberInfo> GetRxNumbers()
        {
            var rxNumbers = new List<RxNumberInfo>();
            foreach (var child in RxNumbersContainer.Children)
            {
                if (child.GetType() == typeof(RxTextBox))
                {
                    var textBox = (RxTextBox)child;
                    if (!string.IsNullOrEmpty(textBox.Text))
                    {
                        rxNumbers.Add(new RxNumberInfo { RxNumber = textBox.Text, RxEntryMethod = textBox.RxEntryMethod, vcCompanyStoreID = textBox.CompanyStoreID });
                    }
                }
            }

            return rxNumbers;
        }

        /// <summary>
        /// Picks the box a scan fills, counting back past the trailing child. With 11 or fewer
        /// children that is index Count - 2, the last box. With more than 11 it is index Count - 3,
        /// skipping one more child.
        /// </summary>
        private RxTextBox LastRxTextBox
        {
            get
            {
                if (RxNumbersContainer.Children.Count > 11)
                    return (RxTextBox)RxNumbersContainer.Children[RxNumbersContainer.Children.Count - 3];
                return (RxTextBox)RxNumbersContainer.Children[RxNumbersContainer.Children.Count - 2];
            }
        }

        /// <summary>
        /// Returns true when the completion should not add a box. That is either the repeated
        /// Android event or a duplicate that was found and cleared.
        /// </summary>
        private async Task<bool> CheckForDuplicatesManual(RxTextBox source)
        {

            if (Screen.IsAndroid)  //Fix on Android SelectedIndexChanged event firing twice
            {
                if (LastDupTextBox == source && LastDupTextValue == source.Text)
                {
                    LastDupTextBox = null;
                    LastDupTextValue = null;
                    return true;
                }
                else
                {
                    LastDupTextBox = source;
                    LastDupTextValue = source.Text;
                }
            }

            // Normalises the typed text through the same parser as scans. When parsing fails, the
            // raw text stays in the box.
            try
            {
                source.Text = await RefillController.ParseRxNumber(source.Text);
            }
            catch (Exception)
            {
                //do nothing
            }

            var rxNumbers = new List<string>();

            // Scans every box in order, not just the source, so an existing duplicate pair
            // anywhere also triggers. Both the source and the later box of the first repeated pair
            // are cleared. For example, boxes A="5" and B="5" with A as source clear both A and B.
            foreach (var child in RxNumbersContainer.Children)
            {
                if (child.GetType() == typeof(RxTextBox))
                {
                    var textBox = (RxTextBox)child;
                    if (!string.IsNullOrEmpty(textBox.Text))
                    {
                        if (!rxNumbers.Contains(textBox.Text))
                        {
                            rxNumbers.Add(textBox.Text);
                        }
                        else
                        {
                            await ShowAlertAsync(AppResources.Get("RefillNumbers_AlertTitle"), string.Format("The rx# {0} is already in the list.", source.Text));
                            source.Text = string.Empty;
                            textBox.Text = string.Empty;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs after a box's text is completed. If the value is kept, the box is marked as typed
        /// and a new empty box may be added. Any exception is only logged.
        /// </summary>
        private async void OnRxTextBoxCompleted(RxTextBox source, EventArgs args)
        {
            try
            {
                if (!await CheckForDuplicatesManual(source))
                {
                    source.RxEntryMethod = (int)RxEntryMethod.Typed; //reset in case user pasted from app

                    CheckAddNewRxTextBox();
                }
            }
            catch (Exception ex)
            {
                Analytics.LogException(ex, "RefillNum_failed_dupcheck");
            }
        }

        /// <summary>
        /// Shows the activity indicator while the controller handles going back with the current
        /// Data, then returns true.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                await RefillController.BackBtnClicked(PageID, Data);
            });
            return true;
        }

        /// <summary>
        /// Gathers the non-empty boxes into Data and, when there is at least one, parses them and
        /// switches to the page the controller picks. An empty list only shows an alert.
        /// </summary>
        private async void Continue_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                Data.RxNumbers = GetRxNumbers();
                if (Data.RxNumbers.Count > 0)
                {
                    // Cleared before the await so that, if ParseRxNumbers throws, the flag is
                    // false rather than left over from an earlier run.
                    Data.IsFinishedRxNumber = false;
                    Data.IsFinishedRxNumber = await RefillController.ParseRxNumbers(Data);
                    NavController.SwitchPage(await RefillController.GetNextPage(Data), true, 1);
                }
                else
                {
                    await ShowAlertAsync(AppResources.Get("RefillRx_AlertTitle"), AppResources.Get("RefillRx_NoRx"));
                }
            }, AppResources.Get("RefillRx_AlertTitle"));

        }

        /// <summary>
        /// Leaves the refill flow and returns to the home page without saving the boxes into Data.
        /// </summary>
        private void Cancel_Clicked(object sender, EventArgs e)
        {
            NavController.GoHome();
        }
    }
}

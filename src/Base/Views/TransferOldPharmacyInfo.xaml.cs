/*
 * Collects the previous pharmacy's phone number and the originating Rx number for a prescription
 * transfer, with an optional photo of the transfer, all stored on the shared TransferModel passed
 * in by the caller. The Rx field can be filled by one of two barcode scanner paths, picked by the
 * static IsScandit flag, and each writes the decoded text into the field on the main thread.
 * Continue checks for empty fields, then validates the phone and the Rx number in that order, and
 * only then marks this step finished and asks TransferController for the next page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using TorvaNia.Base.BarcodeScanner;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Configs;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace TorvaNia.Base.Views
{
    public partial class TransferOldPharmacyInfo : BasePage
    {
        /// <summary>
        /// Static, so one setting selects the scanner path for every instance of this page.
        /// </summary>
        public static bool IsScandit;

        public TransferModel Data { get; set; }

        /// <summary>
        /// Identifies this step to TransferController when the user goes back.
        /// </summary>
        private TransferPages PageID = TransferPages.OldPharmacyInfo;

        public TransferOldPharmacyInfo(TransferModel data)
        {
            Data = data;
            Content.BindingContext = this;
            InitializeComponent();
            SetupCameraBox();

            // The stored phone is shown only when an originating Rx number already exists and the
            // stored phone passes validation, and it is shown in formatted form.
            if (Data.ImageTransfer != null
                && !string.IsNullOrEmpty(Data.ImageTransfer.vcOriginatingRxNumber)
                && Data.ImageTransfer.vcStorePhone != null
                && Validator.Instance.PhoneNumber.IsValid(Data.ImageTransfer.vcStorePhone))
            {
                phone.Text = Validator.Instance.PhoneNumber.Format(Data.ImageTransfer.vcStorePhone);
            }

            // The scanner icon and its command are attached only when the barcode scanner is
            // enabled in the app configuration.
            rxNumber.HasTappedIcon = AppConfigs.BarcodeScannerEnabled;
            if (rxNumber.HasTappedIcon)
            {
                rxNumber.IconTapCommand = ScannerClicked;
            }

            TitleBar.TitleBarText = "Transfer Rx";
        }

        public string Transfer_OldPharmacy_Instruction2
        {
            get
            {
                // Picks the instruction text that matches whether the scanner icon is shown.
                if (AppConfigs.BarcodeScannerEnabled)
                {
                    return AppResources.Get("Transfer_OldPharmacy_Instruction2");
                }
                return AppResources.Get("Transfer_OldPharmacy_Instruction2NoScanner");
            }
        }

        public Command ScannerClicked
        {
            get
            {
                // The log entry is written each time this getter runs, including the read in the
                // constructor, and each read returns a new Command.
                Analytics.LogInfo("Transfer_scanner", "User clicked scanner");
                return new Command(() =>
                {
                    if (IsScandit)
                    {
                        IScanner scanner = DependencyService.Get<IScanner>();
                        // The handler is subscribed before the scan starts so a completion is not
                        // missed, and the early return keeps the ZXing path from running as well.
                        scanner.ScanCompleted += OnScanCompleted;
                        scanner.StartScan(this, "BarcodeScanner_Title", "BarcodeScanner_Instruction");
                        return;
                    }

                    var options = new MobileBarcodeScanningOptions();
                    // Decoding is limited to these five formats.
                    options.PossibleFormats = new List<BarcodeFormat>
                    {
                        BarcodeFormat.CODE_39,
                        BarcodeFormat.CODE_93,
                        BarcodeFormat.CODE_128,
                        BarcodeFormat.EAN_13,
                        BarcodeFormat.QR_CODE
                    };

                    var zxing = new ZXingScannerView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Options = options
                    };
                    zxing.OnScanResult += (result) =>
                    {
                        // The ZXing callback runs off the UI thread, and every frame read before
                        // the first queued action runs queues one more. Only the first action,
                        // which stops analysis, writes the field and pops the page.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (!zxing.IsAnalyzing) return;
                            zxing.IsAnalyzing = false;
                            rxNumber.Text = result.Text;
                            await Navigation.PopAsync();
                        });
                    };
                    // The scanner page hosts the view built above, and the result handler pops it
                    // after the first read.
                    Navigation.PushAsync(new ZxingScannerPage(zxing, "BarcodeScanner_Title", "BarcodeScanner_Instruction"));
                });
            }
        }

        private void OnScanCompleted(object source, EventArgs args)
        {
            IScanner scanner = DependencyService.Get<IScanner>();
            // The handler removes itself because each click subscribes it again, so leaving it
            // attached would run it once per earlier click.
            scanner.ScanCompleted -= OnScanCompleted;

            var result = (ScannerResult)args;
            // A cancelled scan leaves the field unchanged, and the field is written on the main
            // thread.
            if (!result.IsCancel)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    rxNumber.Text = result.Barcode;
                });
            }
        }

        public Command CameraClicked
        {
            get
            {
                Analytics.LogInfo("Transfer_camera", "User clicked camera");
                return new Command(async () =>
                {
                    // If a photo already exists, a tap opens the review page instead of the
                    // camera, and if there is no photo and no usable camera, the tap does nothing.
                    if (Data.ImageTransfer.HasTransferImage)
                    {
                        await Navigation.PushAsync(new TransferReviewPhoto(Data));
                    }
                    else if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                    {
                        byte[] photo = await TransferController.TakeTransferPhoto();
                        Data.ImageTransfer.bTransferImage = photo;
                        // Refreshes the box so it switches to its after-photo state.
                        SetupCameraBox();
                    }
                });
            }
        }

        public void SetupCameraBox()
        {
            if (Data.ImageTransfer.HasTransferImage)
            {
                CameraBoxControl.LabelText = "";
                CameraBoxControl.InstructionText = AppResources.Get("CameraBoxView_InstructionAfter");
                CameraBoxControl.IsAfter = true;
                // The factory opens a new stream over the photo on every call, so a reload of the
                // image reads the whole photo again.
                byte[] photo = Data.ImageTransfer.bTransferImage;
                CameraBoxControl.IconSource = ImageSource.FromStream(() => new MemoryStream(photo));
                return;
            }

            CameraBoxControl.LabelText = AppResources.Get("CameraBoxView_TitleBefore");
            CameraBoxControl.InstructionText = AppResources.Get("CameraBoxView_InstructionBefore");
            CameraBoxControl.IsAfter = false;
            // Clearing the icon drops any earlier photo preview.
            CameraBoxControl.IconSource = null;
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                string missingItems = GetMissingItems();
                // GetMissingItems only ever appends to the header label, so an equal length means
                // nothing was added. If the phone is empty, the text grows by a line break plus "
                // - " plus the field label, and the lengths differ.
                if (missingItems.Length == AppResources.Get("Label_MissingRequiredInformation").Length)
                {
                    // The cleaned phone is stored on the model before it is validated, so it is
                    // kept even when the phone alert is shown.
                    Data.ImageTransfer.vcStorePhone = Validator.Instance.PhoneNumber.Clean(phone.Text);
                    if (!Validator.Instance.PhoneNumber.IsValid(Data.ImageTransfer.vcStorePhone))
                    {
                        await ShowAlertAsync(AppResources.Get("Title_InvalidStorePhone"), AppResources.Get("Label_InvalidStorePhone"), null, TextAlignment.Center);
                    }
                    else if (!Validator.Instance.RxNumber.IsValidForTransfers(Data.ImageTransfer.vcOriginatingRxNumber))
                    {
                        await ShowAlertAsync(AppResources.Get("Title_InvalidRxNumber"), AppResources.Get("Label_InvalidRxNumber"), null, TextAlignment.Center);
                    }
                    else
                    {
                        // This flag is set only after both checks pass, and the next page is then
                        // computed from the updated model.
                        Data.IsFinishedOldPharmacyInfo = true;
                        NavController.SwitchPage(TransferController.GetNextPage(Data), true, 1);
                    }
                }
                else
                {
                    await ShowAlertAsync(AppResources.Get("Title_MissingRequiredInformation"), missingItems, null, TextAlignment.Center);
                }
            }, null, false);
        }

        private string GetMissingItems()
        {
            string missingItems = AppResources.Get("Label_MissingRequiredInformation");
            if (string.IsNullOrEmpty(phone.Text))
            {
                // Each missing field adds one line with its on-screen label.
                missingItems += string.Format("\n - {0}", phone.LabelText);
            }
            // The Rx check reads the model value rather than the field's text, while the phone
            // check reads the field.
            if (string.IsNullOrEmpty(Data.ImageTransfer.vcOriginatingRxNumber))
            {
                missingItems += string.Format("\n - {0}", rxNumber.LabelText);
            }
            return missingItems;
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                // Back navigation is handed to TransferController with this page's ID, behind the
                // activity indicator.
                await TransferController.BackBtnClicked(PageID, Data);
            }, null, false);
            return true;
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel skips the transfer flow and goes straight to the home page.
            NavController.GoHome();
        }
    }
}

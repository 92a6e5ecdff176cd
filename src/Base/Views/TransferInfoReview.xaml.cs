/*
 * Shows the review step of a transfer flow and submits it. The read-only properties format fields
 * of the shared TransferModel for binding. The tap commands clear completion flags on that model
 * and ask TransferController.GetNextPage for the page to show. The constructor binds the page to
 * itself and sets up the camera box from whether a photo exists. On Continue, the page may ask the
 * user to confirm TransferAll, makes sure a contact id exists, fills ImageTransfer with the
 * destination store, MIME type and Base64 photo, and submits it through IWebApi. Success marks the
 * model submitted and moves on; failure shows the error message.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using System.IO;

namespace TorvaNia.Base.Views
{
    public partial class TransferInfoReview : BasePage
    {
        public TransferModel Data { get; set; }
        public string Name { get => Data.ImageTransfer.nvcFirstname + " " + Data.ImageTransfer.nvcLastname; }
        /// <summary>
        /// The "/" in this custom format is the current culture's date separator, so the shown text
        /// can vary with culture.
        /// </summary>
        public string Birthdate { get => Data.ImageTransfer.dtDateOfBirth.ToString("MM/dd/yyyy"); }
        public string PatientPhone { get => FormatPhoneNumber(Data.ImageTransfer.vcPatientPhone); }
        public string OldPharmacyPhone { get => FormatPhoneNumber(Data.ImageTransfer.vcStorePhone); }
        public string NewPharmacyPhone { get => FormatPhoneNumber(Data.SelectedStore.vcPharmacyPhone); }
        public bool HasPhoto { get => Data.ImageTransfer.HasTransferImage; }
        public string AddressLine2 { get => $"{Data.SelectedStore.nvcCity}, {Data.SelectedStore.nvcState} {Data.SelectedStore.vcZip}"; }
        public Command CameraClicked
        {
            // Each read of the property builds a new Command, so no state is kept between taps.
            get => new Command(async () =>
            {
                // With no photo taken, tapping the camera does nothing.
                if (Data.ImageTransfer.HasTransferImage)
                {
                    await Navigation.PushAsync(new TransferReviewPhoto(Data));
                }
            });
        }
        public Command PatientTappedCommand
        {
            get => new Command(() => 
            {
                // Both patient and old-pharmacy flags are cleared, so GetNextPage sees Data as if
                // those steps were unfinished.
                Data.IsFinishedPatientInfo = Data.IsFinishedOldPharmacyInfo = false;
                NavController.SwitchPage(TransferController.GetNextPage(Data));
            });
        }
        public Command NewStoreTappedCommand
        {
            get => new Command(() =>
            {
                Data.IsFinishedSelectStore = false;
                NavController.SwitchPage(TransferController.GetNextPage(Data));
            });
        }

        /// <summary>
        /// Passed to TransferController.BackBtnClicked so the controller knows which step the back
        /// action came from.
        /// </summary>
        private TransferPages PageID = TransferPages.Review;

        public TransferInfoReview(TorvaNia.Base.Models.TransferModel data)
        {
            Data = data;
            Content.BindingContext = this;
            InitializeComponent();
            TitleBar.TitleBarText = "Transfer Rx";
            // Runs after InitializeComponent because it sets properties on CameraBoxControl, which
            // comes from the XAML.
            SetupCameraBox();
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
            }
            else
            {
                CameraBoxControl.LabelText = AppResources.Get("CameraBoxView_TitleBefore");
                CameraBoxControl.InstructionText = AppResources.Get("CameraBoxView_InstructionBefore");
                CameraBoxControl.IsAfter = false;
                CameraBoxControl.IconSource = null;
            }
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                await TransferController.BackBtnClicked(PageID, Data);
            });
            // Returns true whatever the controller did, after the busy indicator closes.
            return true;
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Stays false unless TransferAll is set and the user confirms the warning dialog.
                bool isConfirmAll = false;
                if (Data.TransferAll)
                {
                    var title = AppResources.Get("Transfer_Review_Dialog_Title");
                    var message = AppResources.Get("Transfer_Review_Dialog_Message");
                    isConfirmAll = await ShowDialogWithIcon(title, message, Images.Warning);
                }

                // Submits when TransferAll is off, or when it is on and confirmed; "&" on two
                // bools gives the same result as "&&" here.
                if (!Data.TransferAll || Data.TransferAll & isConfirmAll)
                {
                    // Falls back to the mockup API when no IWebApi is registered with
                    // DependencyService.
                    IWebApi webApi =
                    DependencyService.Get<IWebApi>() ??
                    new TorvaNia.RxWebApi.Mockup.WebApiMockup();

                    // The contact id is fetched or created only when the session doesn't already
                    // hold one.
                    if (string.IsNullOrEmpty(SessionSettings.ContactId))
                    {
                        await TransferController.InsertOrGetContactId(Data);
                    }

                    bool isGuid = Guid.TryParse(SessionSettings.ContactId, out Guid contactId);
                    Data.ImageTransfer.iDstStoreID = Data.SelectedStore.iStoreID;
                    Data.ImageTransfer.vcTransferImageMimeType = "image/jpg";

                    // Base64 text is about 4/3 the size of the bytes, so a 3 MB photo becomes
                    // about a 4 MB string, held alongside the bytes until the submit succeeds.
                    Data.ImageTransfer.vcTransferImageString =
                        Data.ImageTransfer.HasTransferImage ?
                        Convert.ToBase64String(Data.ImageTransfer.bTransferImage) : null;

                    // Records the user's confirmation rather than the checkbox, so this is false
                    // whenever TransferAll was off.
                    Data.ImageTransfer.bTransferAll = isConfirmAll;

                    GC.Collect();

                    var apiResponse = await webApi.Refill.SubmitTransferWithImage(
                        Data.ImageTransfer, contactId);

                    if (apiResponse.success)
                    {
                        // Only after a successful submit are the raw bytes and the Base64 copy
                        // dropped, so a failed submit keeps the photo for the retry.
                        Data.ImageTransfer.bTransferImage = null;
                        Data.ImageTransfer.vcTransferImageString = null;
                        Data.IsSubmitted = true;

                        GC.Collect();

                        NavController.SwitchPage(TransferController.GetNextPage(Data), true);
                    }
                    else
                    {
                        // The server's errorMessage is shown to the user as part of the alert
                        // text.
                        await ShowAlertAsync("Alert", $"Failed to submit transfer, {apiResponse.errorMessage}");
                    }
                }
                else
                {
                    // This branch is reached only when TransferAll was on and the user declined,
                    // so the toggle sets it to false. The checkbox is then synced on the main
                    // thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Data.TransferAll = !Data.TransferAll;
                        TransferAllCheckBox.Checked = Data.TransferAll;
                    });
                }
            });
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            NavController.GoHome();
        }

        /// <summary>
        /// Reads Length first, so phoneNumber must not be null. For example, "5551234567" gives
        /// "(555)123-4567". An 11-character value drops its first character, so "15551234567" gives
        /// the same result. Any other length is returned unchanged.
        /// </summary>
        private string FormatPhoneNumber(string phoneNumber)
        {
            if (phoneNumber.Length == 10)
            {
                var areacode = phoneNumber.Substring(0, 3);
                var prefix = phoneNumber.Substring(3, 3);
                var number = phoneNumber.Substring(6);
                return $"({areacode}){prefix}-{number}";
            }
            else if (phoneNumber.Length == 11)
            {
                var areacode = phoneNumber.Substring(1, 3);
                var prefix = phoneNumber.Substring(4, 3);
                var number = phoneNumber.Substring(7);
                return $"({areacode}){prefix}-{number}";
            }
            else
            {
                return phoneNumber;
            }
        }
    }
}

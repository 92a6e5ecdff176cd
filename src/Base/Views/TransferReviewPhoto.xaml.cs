/*
 * Shows the transfer photo held in the shared TransferModel and lets the user leave or retake it.
 * Cancel, confirm and the back action all pass PageID and Data to
 * TransferController.BackBtnClicked. Retake pops this page, may overwrite the image bytes with a
 * new capture, then switches to the page the controller picks next.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using Plugin.Media;
using TorvaNia.Base.Services;
using System.IO;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferReviewPhoto : BasePage
    {
        /// <summary>
        /// Shared with TransferController, and RetakePhoto writes the new image bytes into it, so
        /// the next page sees them.
        /// </summary>
        private TransferModel Data;
        private TransferPages PageID = TransferPages.PhotoReview;

        public TransferReviewPhoto(TransferModel data)
        {
            Data = data;

            InitializeComponent();

            TitleBar.TitleBarText = "Transfer Rx";

            var photo = data.ImageTransfer.bTransferImage;
            // The factory opens a new MemoryStream over the photo on every call, so each load by
            // the Image reads the whole photo.
            ReviewPhoto.Source = ImageSource.FromStream(() => { return new MemoryStream(photo); });
            // The height is the screen width, and Aspect.Fill stretches the photo to the view's
            // bounds without keeping its own ratio.
            ReviewPhoto.HeightRequest = Screen.Width;

            ReviewPhoto.Aspect = Aspect.Fill;
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await TransferController.BackBtnClicked(PageID, Data);
        }

        async void ConfirmUsePhoto(object sender, EventArgs e)
        {
            await TransferController.BackBtnClicked(PageID, Data);
        }

        async void RetakePhoto(object sender, EventArgs e)
        {
            await Navigation.PopAsync();

            // Without a usable camera the old bytes stay, and the flow still moves on to the next
            // page.
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                Data.ImageTransfer.bTransferImage = await TransferController.TakeTransferPhoto();

            NavController.SwitchPage(TransferController.GetNextPage(Data),true);
        }

        protected async override Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                await TransferController.BackBtnClicked(PageID, Data);
            });

            return true;
        }
    }
}

/*
 * Runs a multi-step prescription transfer by checking flags and fields on a TransferModel and
 * returning the page for the first step that is not complete: patient info, old pharmacy info,
 * store selection, review, then the submitted page. Back navigation never keeps a history; it
 * clears or sets completion flags and asks the same resolver for the next page, so the flags alone
 * decide where the user lands. Contact details are inserted or updated through the web API, and
 * the resulting id is cached in SessionSettings.ContactId for later calls. Label photos come from
 * the camera plugin as raw bytes, with an empty array meaning no photo.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using TorvaNia.RxWebApi.Mockup;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Manages the Transfer process
    /// </summary>
    public class TransferController : IAppProcessController
    {
        public async Task<Page> GetNextPage(AppProcess process)
        {
            // The process argument is ignored, so this entry point always starts from a default
            // model.
            return TransferController.GetNextPage();
        }

        public static ContentPage GetNextPage(TransferModel data = null)
        {
            // Checks run in order and the first failing one picks the page; a flag is reset when
            // its data is missing, so stale flags cannot skip a step. Example:
            // IsFinishedOldPharmacyInfo is true but vcStorePhone is empty, so the flag becomes
            // false and TransferOldPharmacyInfo is shown.
            data = (data == null) ? TransferModel.GetDefault() : data;
            if (!data.IsFinishedPatientInfo || data.ImageTransfer == null)
            {
                data.IsFinishedPatientInfo = false;
                return new TransferPatientInfo(data);
            }
            else if (!data.IsFinishedOldPharmacyInfo ||
                 string.IsNullOrEmpty(data.ImageTransfer.vcStorePhone) ||
                 string.IsNullOrEmpty(data.ImageTransfer.vcOriginatingRxNumber))
            {
                data.IsFinishedOldPharmacyInfo = false;
                return new TransferOldPharmacyInfo(data);
            }
            else if (!data.IsFinishedSelectStore || data.SelectedStore == null)
            {
                // The store locator gets the transfer model together with the process it belongs
                // to.
                StoreLocatorModel storeLocatorData = new StoreLocatorModel{
                    Process = MainProcesses.Transfer,
                    ProcessModel = data
                };
                return StoreLocatorController.ShowStoreSearch(storeLocatorData);
            }
            else if (!data.IsSubmitted)
            {
                return new TransferInfoReview(data);
            }
            else // submitted
            {
                return new TransferSubmitted(data, "");
            }
        }

        public async static Task BackBtnClicked(TransferPages currentPage, Models.TransferModel data)
        {
            switch (currentPage)
            {
                case TransferPages.PatientInfo:
                    NavController.GoHome();
                    break;
                case TransferPages.OldPharmacyInfo:
                    // With both flags cleared, the resolver returns the patient info page.
                    data.IsFinishedPatientInfo = data.IsFinishedOldPharmacyInfo = false;
                    NavController.SwitchPage(TransferController.GetNextPage(data));
                    break;
                case TransferPages.PhotoReview:
                    // No flag changes here, so the resolver returns whatever step the current data
                    // reaches.
                    NavController.SwitchPage(TransferController.GetNextPage(data));
                    break;
                case TransferPages.StoreSearch:
                    // The resolver returns the old pharmacy page, as long as the patient info
                    // checks still pass.
                    data.IsFinishedOldPharmacyInfo = false;
                    NavController.SwitchPage(TransferController.GetNextPage(data));
                    break;
                case TransferPages.Review:
                    // Store selection is marked finished and old pharmacy info is cleared, so
                    // going back from review lands on the old pharmacy page rather than on store
                    // search.
                    data.IsFinishedSelectStore = true;
                    data.IsFinishedOldPharmacyInfo = false;
                    NavController.SwitchPage(TransferController.GetNextPage(data));
                    break;
                default:
                    NavController.GoHome();
                    break;
            }
        }

        public async static Task<String> InsertOrGetContactId(Models.TransferModel data)
        {
            // When no IWebApi is registered with the DependencyService, the mockup is used.
            IWebApi webApi = DependencyService.Get<IWebApi>() ?? new WebApiMockup();
            ApiResponse<string> response;
            // The same string carries either the contact id or an error message, so callers get
            // both through one return value. With no cached id, a new contact is inserted and its
            // id is cached only on success.
            if (String.IsNullOrEmpty(SessionSettings.ContactId))
            {
                response = await webApi.Contact.SubmitRefillContactInfo(data.Contact);
                if (response.error)
                {
                    return response.errorMessage;
                }
                else
                {
                    SessionSettings.ContactId = response.data;
                    return response.data;
                }
            }

            // see if we already have a contact Id
            Guid contactGuid;
            // A cached id that parses as a Guid leads to an update, and the cached id is returned
            // unchanged.
            if (Guid.TryParse(SessionSettings.ContactId, out contactGuid))
            {
                ApiResponse<string> updateResponse = await webApi.Contact.UpdateRefillContactInfo(data.Contact, contactGuid);
                if (updateResponse.error)
                {
                    return updateResponse.errorMessage;
                }
                return SessionSettings.ContactId;
            }
            // if Guid.TryParse fails for some reason,
            // clear SessionSettings.ContactId and insert a new contact
            ApiResponse<string> insertResponse = await webApi.Contact.SubmitRefillContactInfo(data.Contact);
            if (insertResponse.error)
            {
                return insertResponse.errorMessage;
            }
            else
            {
                SessionSettings.ContactId = insertResponse.data;
                return insertResponse.data;
            }
        }

        /// <summary>
        /// Opens the camera and returns the photo taken
        /// </summary>
        /// <returns>The byte array corresponding to the photo taken</returns>
        public async static Task<byte[]> TakeTransferPhoto()
        {
            // The file name carries a UTC timestamp to the second.
            StoreCameraMediaOptions mediaOptions = new StoreCameraMediaOptions
            {
                Directory = "Receipts",
                Name = $"RxLabel{DateTime.UtcNow:yyyyMMddHHmmss}.jpg",
                PhotoSize = PhotoSize.Medium
            };
            GC.Collect();
            try
            {
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                // Permissions are requested only if either one is missing, and both are requested
                // together.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }
                // The photo is taken only when the media plugin initializes and both permissions
                // are granted; otherwise control falls through to the empty result.
                if ((await CrossMedia.Current.Initialize()) && cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    MediaFile file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);
                    if (file != null)
                    {
                        using (Stream stream = file.GetStream())
                        {
                            // The whole stream is read with a single ReadAsync into a buffer sized
                            // from stream.Length.
                            byte[] bytes = new byte[stream.Length];
                            await stream.ReadAsync(bytes, 0, (int)stream.Length);
                            return bytes;
                        }
                    }
                }
            }
            catch (OperationCanceledException operationCanceled)
            {
                Console.Write($"Operation canceled error:\n{operationCanceled.StackTrace}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Take photo error:{e.Message}");
            }
            // An empty array covers denied permissions, a cancelled capture, a null file and any
            // caught exception.
            return new byte[0];
        }
    }
}

/*
 * Drives the refill flow as a state machine over RefillModel. GetNextPage reads the model's
 * completion flags and returns the page for the first unfinished step; once every step is done it
 * calls ValidateThenSubmitRefill. Submission chains web calls in a fixed order: the contact is
 * created or updated to get a contact GUID, the Rx set is validated to get a batch ID, any push
 * tokens are attached to that batch, and then the refill is submitted. Failures surface as
 * UserException. BackBtnClicked rewinds by changing flags and calling GetNextPage again, so the
 * flags are the shared state that decides navigation.
 */
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using TorvaNia.RxWebApi.Mockup;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
	public class RefillController : IAppProcessController
	{
		/// <summary>
		/// Shared by every static method. Falls back to the mockup when DependencyService has no
		/// IWebApi registered.
		/// </summary>
		static IWebApi WebApi = DependencyService.Get<IWebApi>() ?? new WebApiMockup();
		/// <summary>
		/// Resolved once, with no fallback. ValidateThenSubmitRefill reads its PushTokens after a
		/// batch is validated.
		/// </summary>
		static IPushHandler PushHandler = DependencyService.Get<IPushHandler>();

		public async Task<Page> GetNextPage(AppProcess process)
		{
			// The process argument is not used. The flow always starts from RefillModel.GetDefault
			// through the overload below.
			return await GetNextPage((RefillModel)null);
		}

		static public async Task<ContentPage> GetNextPage(RefillModel data = null)
		{
			data = data == null ? await RefillModel.GetDefault() : data;

			// Steps are checked in this order: contact, Rx numbers, autofill, pickup time, review.
			// When Contact or RxNumbers is null, the flag is reset so the step counts as
			// unfinished even if it had been marked done.
			if (!data.IsFinishedContact || data.Contact == null)
			{
				data.IsFinishedContact = false;
				return new RefillContactInfo(data);
			}
			else if (!data.IsFinishedRxNumber || data.RxNumbers == null)
			{
				data.IsFinishedRxNumber = false;
				return new RefillRxNumbers(data);
			}
			else if (data.ShowAutofill)
			{
				// There is no finished flag for autofill here. As long as ShowAutofill stays true,
				// this method keeps returning the autofill page.
				return new RefillAutofill(data);
			}
			else if (!data.IsFinishedPickupTime && Features.IsEnableRefillPickupTime && !data.bTreatAsTransfer)
			{
				// Pickup time is skipped when the feature is off or the refill is treated as a
				// transfer. Control then falls through to review.
				return new RefillPickupTime(data);
			}
			else if (!data.IsFinishedReview)
			{
				return new RefillReview(data);
			}
			else
			{
				// Reached only when contact, Rx numbers and review are finished and autofill is
				// not pending, so the next page comes from the submission result.
				return await ValidateThenSubmitRefill(data);
			}
		}

		/// <summary>
		/// Returns either a contact GUID string or the web API's error message. Callers tell them
		/// apart with Guid.TryParse, as ValidateThenSubmitRefill does.
		/// </summary>
		static public async Task<string> InsertOrGetContactId(RefillModel data)
		{
			// The names are written to app properties before any web call, so they are kept even
			// if the call fails.
			MiscUtils.UpdateAppProperty("firstName", data.Contact.nvcFirstName);
			MiscUtils.UpdateAppProperty("lastName", data.Contact.nvcLastName);

			// With no cached id, a new contact is submitted and the returned id is cached in
			// SessionSettings for later calls.
			if (string.IsNullOrEmpty(SessionSettings.ContactId))
			{
				var response = await WebApi.Contact.SubmitRefillContactInfo(data.Contact);
				if (response.error) return response.errorMessage;
				SessionSettings.ContactId = response.data;
				return response.data;
			}
			else
			{
				// A cached id that does not parse as a GUID is treated like no id: a new contact
				// is submitted and the cache is overwritten.
				if (Guid.TryParse(SessionSettings.ContactId, out Guid contactId))
				{
					var response = await WebApi.Contact.UpdateRefillContactInfo(data.Contact, contactId);
					// When the update succeeds, the already cached id is returned unchanged.
					if (response.error) return response.errorMessage;
					else return SessionSettings.ContactId;
				}
				else
				{
					var response = await WebApi.Contact.SubmitRefillContactInfo(data.Contact);
					if (response.error) return response.errorMessage;
					SessionSettings.ContactId = response.data;
					return response.data;
				}
			}
		}

		/// <summary>
		/// Looks up pickup times for one store, with bSendUTC false. An error response throws
		/// instead of returning null.
		/// </summary>
		static public async Task<CompanyStorePickupInfo> GetStorePickupInfo(CompanyStore store)
		{
			var info = new StorePickupInfo() { iStoreID = store.iStoreID, bSendUTC = false };
			var response = await WebApi.Store.GetStorePickupTimes(info);
			if (response.error) throw new UserException("Error", response.errorMessage);
			else return response.data;
		}

		static public async Task<ContentPage> ValidateThenSubmitRefill(RefillModel data)
		{
			var contactId = await InsertOrGetContactId(data);
			// A non-GUID result is the error text from InsertOrGetContactId. It is stored on the
			// model and shown under the review alert title.
			if (!Guid.TryParse(contactId, out Guid contactIdGUID))
			{
				data.RefillResultError = contactId;
				throw new UserException(AppResources.Get("RefillReview_AlertTitle"), data.RefillResultError);
			}

			var info = new ValidateRefillSubmit();
			info.iSourceStoreID = data.SelectedStore.iStoreID;
			// The target store is NewRefillStore when one was picked; otherwise source and target
			// are the same selected store.
			info.iTargetStoreID = data.NewRefillStore != null ? data.NewRefillStore.iStoreID : data.SelectedStore.iStoreID;
			info.idPatientToken = data.Contact.idPatientToken;
			foreach (var rx in data.RxNumbers)
			{
				var set = new RxSetInfo();
				// Every set gets key id 0. The autofill bool is sent as 1 or 0.
				set.iKeyID = 0;
				set.vcRefillNumber = rx.RxNumber;
				set.iAutoRefillRequested = rx.IsAutofill ? 1 : 0;
				set.iRxEntryMethod = rx.RxEntryMethod;
				set.vcCompanyStoreID = rx.vcCompanyStoreID;
				info.RxNumbers.Add(set);
			}
            var response = await WebApi.Refill.ValidateRefillNew(info, contactIdGUID);
            if (response.error)
            {
                data.RefillResultError = "Failed to validate refill";
                if (!string.IsNullOrEmpty(response.errorMessage))
                    data.RefillResultError += $", {response.errorMessage}";
                throw new UserException(AppResources.Get("RefillReview_AlertTitle"), data.RefillResultError);
            }
            else
            {
                data.ValidateResult = response.data;
                // An internal transfer ends the flow here with a TransferSubmitted page. No batch
                // check or submit call happens. The message is the server's errorMessage if
                // present, otherwise built from the store phone.
                if (data.ValidateResult.bIsInternalTransfer)
                {
                    var vcInternalTransferMessage = string.Empty;
                    if (!string.IsNullOrEmpty(response.errorMessage))
                    {
                        vcInternalTransferMessage = response.errorMessage;
                    }
                    else
                    {
                        // Prefers the pharmacy phone and falls back to the general store phone
                        // when the pharmacy phone is empty.
                        string pharmacyPhone = !string.IsNullOrEmpty(data.SelectedStore.vcPharmacyPhone) ? data.SelectedStore.vcPharmacyPhone : data.SelectedStore.vcStorePhone;
                        // Only digit strings that parse as long are formatted, e.g. 5551234567
                        // becomes (555) 123-4567. Otherwise the message stays empty.
                        if (long.TryParse(pharmacyPhone, out long phoneNumber))
                        {
                            string formattedPhone = string.Format("{0:(###) ###-####}", phoneNumber);
                            vcInternalTransferMessage = $"The prescriptions requested for refill were originally filled at different stores. We have submitted the refills to the requested pickup store. Please call the store at {formattedPhone} if you need further assistance.";
                        }
                    }
                    return new TransferSubmitted(new TransferModel(), vcInternalTransferMessage);
                }
                else if (data.ValidateResult.iBatchID <= 0)
                {
                    // A batch id of zero or below counts as a failed validation even when the
                    // response carries no error flag.
                    data.RefillResultError = "Failed to validate refill";
                    if (!string.IsNullOrEmpty(response.errorMessage))
                        data.RefillResultError += $", {response.errorMessage}";
                    throw new UserException(AppResources.Get("RefillReview_AlertTitle"), data.RefillResultError);
                }
                else
                {
					// Tokens are linked to the validated batch before submission. A failure here
					// aborts before SubmitRefill is called.
					if (PushHandler.PushTokens.Count > 0)
				{
					var pushTokenInfo = new PushTokenInfo();
					pushTokenInfo.iBatchID = data.ValidateResult.iBatchID;
					pushTokenInfo.PushTokens.AddRange(PushHandler.PushTokens);
					var pushTokensResult = await WebApi.Refill.InsertPushTokens(pushTokenInfo, contactIdGUID);
					if (pushTokensResult.error) throw new UserException(AppResources.Get("RefillReview_AlertTitle"), pushTokensResult.errorMessage);
				}
                var refillInfo = new SubmitRefillInfo();
                    refillInfo.iBatchID = data.ValidateResult.iBatchID;
                    // Submits the RxSet returned by validation, not the locally built list.
                    refillInfo.RxNumbers = data.ValidateResult.RxSet;
                    refillInfo.dtRefillDate = data.PickupTime;
                    var result = await WebApi.Refill.SubmitRefill(refillInfo, contactIdGUID);
                    if (result.success)
                    {
                        // On success the one-off store choice is dropped, leaving only any saved
                        // favorite under "selectStore".
                        Application.Current.Properties.Remove("currentSelectedStore");
                        return new RefillResult(data, refillInfo, result.data);
                    }
                    else
                    {
                        data.RefillResultError = $"Failed to submit refill, {result.errorMessage}";
                        throw new UserException(AppResources.Get("RefillReview_AlertTitle"), data.RefillResultError);
                    }
                }
            }
		}

		/// <summary>
		/// On success this returns the response's errorMessage field, not its data.
		/// </summary>
		static public async Task<string> MedSyncPostLead(int iRequestBatchID)
		{
			var response = await WebApi.Refill.MedSyncPostLead(iRequestBatchID);
			if (response.error) throw new UserException("Invalid Rx Number!", response.errorMessage) { TextAlignment = -1 };
			else return response.errorMessage;
		}

		static public async Task<string> ParseRxNumber(string num)
		{
			var info = new BarcodeInfo();
			info.vcRefillNumber = num;
			var response = await WebApi.Refill.ParseBarcode(info);
			if (response.error) throw new UserException("Invalid Rx Number!", response.errorMessage) { TextAlignment = -1 };
			else return response.data;
		}

		/// <summary>
		/// Rewrites each RxNumber in place with the server-parsed value and reuses one BarcodeInfo.
		/// The first failing number throws, and entries before it stay rewritten. The result is
		/// only ever true; failures come as exceptions.
		/// </summary>
		static public async Task<bool> ParseRxNumbers(RefillModel data)
		{
			var info = new BarcodeInfo();

			for(int num = 0; num < data.RxNumbers.Count; num ++)
			{
				info.vcRefillNumber = data.RxNumbers[num].RxNumber;
				var response = await WebApi.Refill.ParseBarcode(info);
				if (response.error) throw new UserException("Invalid Rx Number!", response.errorMessage) { TextAlignment = -1 };
				else
				{
					data.RxNumbers[num].RxNumber = response.data;
				}
			}

			return true;
		}

		static public async Task BackBtnClicked(RefillPages currentPage, RefillModel data)
		{
			switch (currentPage)
			{
				case RefillPages.ContactInfo:
                    NavController.GoHome();
					break;
				// Clears both contact and Rx flags, so GetNextPage returns the contact page.
				case RefillPages.RxNumbers:
					data.IsFinishedSelectStore = true;
					data.IsFinishedRxNumber = data.IsFinishedContact = false;
					NavController.SwitchPage(await GetNextPage(data), false, 1);
					break;
				case RefillPages.PickupTime:
					// Batch-refill entries skip the step rewind and go back to account validation.
					if (data.bFromBatchRefill)
					{
                        NavController.SwitchPage(await AccountController.Validate(false), true, 1);
                    }
					else
					{
						// With the Rx flag cleared, GetNextPage goes back to the Rx numbers page,
						// provided the contact step still passes.
						data.IsFinishedPickupTime = data.IsFinishedRxNumber = false;
						NavController.SwitchPage(await GetNextPage(data), false, 1);
					}
					break;
				case RefillPages.Review:
					if (data.bFromBatchRefill)
					{
						NavController.SwitchPage(await AccountController.Validate(false), true, 1);
					}
					else
					{
						// Keeps the earlier steps done and clears pickup and review. GetNextPage
						// then shows autofill if pending, else pickup time when enabled, else the
						// review page again.
						data.IsFinishedSelectStore = data.IsFinishedContact = data.IsFinishedRxNumber = true;
						data.IsFinishedPickupTime = data.IsFinishedReview = false;
						NavController.SwitchPage(await GetNextPage(data), false, 1);
					}
					break;
				default:
					NavController.GoHome();
					break;
			}
		}
	}
}

/*
 * Runs store search, listing and selection, then hands the chosen store back to the flow that
 * opened the locator. StoreLocatorModel carries the calling process and its model. The back,
 * cancel and save handlers switch on that process to resume the refill, transfer, add-patient or
 * create-account flow. Store lookups go through the web API by coordinates, ZIP code, last known
 * device location, or a server forward geocode of an address. Errors surface as UserException. A
 * chosen store is saved as JSON in application properties: under "selectStore" for a favorite and
 * under "currentSelectedStore" for a one-off choice. TryGetCurrentStore reads them back,
 * preferring the one-off key.
 */
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using TorvaNia.RxWebApi.Mockup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
	public class StoreLocatorController : IAppProcessController
	{
		/// <summary>
		/// Falls back to the mockup when DependencyService has no IWebApi registered.
		/// </summary>
		static IWebApi webApi = DependencyService.Get<IWebApi>() ?? new WebApiMockup();
		
		/// <summary>
		/// Static, so one filter set is shared by every caller for the app's lifetime. It stays
		/// null until SetFilters is called.
		/// </summary>
		static StoreLocatorFilter[] StoreLocatorFilters;

		/// <summary>
		/// The process argument is not used. Search always starts from a default model.
		/// </summary>
		public async Task<Page> GetNextPage(AppProcess process)
		{
			return ShowStoreSearch();
		}

		static public async Task BackBtnClicked(StoreLocatorPages currentPage, StoreLocatorModel data)
		{
			switch (currentPage)
			{
				case StoreLocatorPages.StoreSearch:
					await BackStoreSearchClicked(data);
					break;
				case StoreLocatorPages.StoreList:
					// reset got address
					data.bGotAddress = false;
					// Switches back to search with the same model, so earlier search input is
					// kept.
					NavController.SwitchPage(ShowStoreSearch(data), false, 1);
					break;
				case StoreLocatorPages.StoreDetails:
					// The details page was pushed by ShowStoreDetail, so it is popped rather than
					// replaced.
					data.bStoreSelected = false;
					NavController.PopPage();
					break;
				default:
					NavController.GoHome();
					break;
			}
		}

		static public async Task BackStoreSearchClicked(StoreLocatorModel data)
		{
			switch (data.Process)
			{
				case MainProcesses.Refill:
					RefillModel refillData = (RefillModel)data.ProcessModel;
					// The flag follows whether a store was already chosen before the search was
					// opened.
					if (refillData.SelectedStore != null)
						refillData.IsFinishedSelectStore = true;
					else
						refillData.IsFinishedSelectStore = false;
					NavController.SwitchPage(await RefillController.GetNextPage(refillData), false, 1);
					break;
				case MainProcesses.Transfer:
					TransferModel transferData = (TransferModel)data.ProcessModel;
					transferData.IsFinishedOldPharmacyInfo = false;
					NavController.SwitchPage(TransferController.GetNextPage(transferData), false, 1);
					break;
				case MainProcesses.Patient:
					// The Patient process covers two models. Anything that is not an
					// AddPatientModel is cast to CreateAccountModel.
					if (data.ProcessModel is AddPatientModel)
					{
						AddPatientModel patientData = (AddPatientModel)data.ProcessModel;
						NavController.SwitchPage(AccountController.ShowAddPatient(patientData), false, 1);
					}
					else
					{
						CreateAccountModel accountData = (CreateAccountModel)data.ProcessModel;
						accountData.IsEnteredInfo = false;
						NavController.SwitchPage(await AccountController.CreateAccountControl(accountData), false, 1);
					}
					break;
				default:
					NavController.GoHome();
					break;
			}
		}
		/// <summary>
		/// Unlike back, cancel sends refill and transfer straight home after clearing their store
		/// flag. The patient branch matches back.
		/// </summary>
		static public async Task CancelStoreSearchClicked(StoreLocatorModel data)
		{
			switch (data.Process)
			{
				case MainProcesses.Refill:
					RefillModel refillData = (RefillModel)data.ProcessModel;
					refillData.IsFinishedSelectStore = false;
					NavController.GoHome();
					break;
				case MainProcesses.Transfer:
					TransferModel transferData = (TransferModel)data.ProcessModel;
					transferData.IsFinishedOldPharmacyInfo = false;
					NavController.GoHome();
					break;
				case MainProcesses.Patient:
					if (data.ProcessModel is AddPatientModel)
					{
						AddPatientModel patientData = (AddPatientModel)data.ProcessModel;
						NavController.SwitchPage(AccountController.ShowAddPatient(patientData), false, 1);
					}
					else
					{
						CreateAccountModel accountData = (CreateAccountModel)data.ProcessModel;
						accountData.IsEnteredInfo = false;
						NavController.SwitchPage(await AccountController.CreateAccountControl(accountData), false, 1);
					}
					break;
				default:
					NavController.GoHome();
					break;
			}
		}

		/// <summary>
		/// save as favorites for everything
		/// </summary>
		/// <param name="data"></param>
		/// <param name="page"></param>
		/// <returns></returns>
		static public async Task SaveAsFavorite(StoreLocatorModel data, BasePage page)
		{
			string title = AppResources.Get("StoreDetails_SavePrompt_Title");
			string msg = AppResources.Get("StoreDetails_SavePrompt_Message");
			// The branches that call SwitchPage with true pass this value. The add-patient branch
			// uses false and 1 instead.
			int popCount = 2;
			
			switch (data.Process)
			{
				case MainProcesses.Refill:
					RefillModel refillData = (RefillModel)data.ProcessModel;
					// In new-refill-store mode, the store becomes NewRefillStore, which
					// ValidateThenSubmitRefill uses as the target store. It is not saved to app
					// properties. Declining leaves the user on the current page.
					if (refillData.IsNewRefillStore)
					{
						title = AppResources.Get("StoreDetails_SaveNewStorePrompt_Title");
						msg = AppResources.Get("StoreDetails_SaveNewStorePrompt_Message");

						var doit = await page.ShowDialog(title, msg);
						if (doit)
						{
							refillData.NewRefillStore = data.currentSelectedStore;
							refillData.IsFinishedSelectStore = true;
							refillData.IsNewRefillStore = false;
							NavController.SwitchPage(await RefillController.GetNextPage(refillData), true, popCount);
						}
					}
					else
					{
						// Accepting saves the store as the favorite and removes any one-off
						// choice. This branch leaves IsFinishedSelectStore as it was.
						var doit = await page.ShowDialogWithIcon(title, msg, Images.MyStore);
						if (doit)
						{
							MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
							Application.Current.Properties.Remove("currentSelectedStore");

							refillData.SelectedStore = data.currentSelectedStore;
							NavController.SwitchPage(await RefillController.GetNextPage(refillData), true, popCount);
						}
						else
						{
							// Declining still selects the store but saves it only as the one-off
							// choice, which TryGetCurrentStore reads first.
							MiscUtils.UpdateAppProperty("currentSelectedStore", JsonConvert.SerializeObject(data.currentSelectedStore));

							refillData.SelectedStore = data.currentSelectedStore;
							refillData.IsFinishedSelectStore = true;
							NavController.SwitchPage(await RefillController.GetNextPage(refillData), true, popCount);
						}
					}
					break;
				case MainProcesses.Transfer:
					TransferModel transferData = (TransferModel)data.ProcessModel;
					// Transfer follows the same favorite or one-off split, and both answers mark
					// the store step finished.
					var doit1 = await page.ShowDialogWithIcon(title, msg, Images.MyStore);
					if (doit1)
					{
						MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
						Application.Current.Properties.Remove("currentSelectedStore");

						transferData.SelectedStore = data.currentSelectedStore;
						transferData.IsFinishedSelectStore = true;
						NavController.SwitchPage(TransferController.GetNextPage(transferData), true, popCount);
					}
					else
					{
						MiscUtils.UpdateAppProperty("currentSelectedStore", JsonConvert.SerializeObject(data.currentSelectedStore));
						transferData.SelectedStore = data.currentSelectedStore;
						transferData.IsFinishedSelectStore = true;
						NavController.SwitchPage(TransferController.GetNextPage(transferData), true, popCount);
					}
					break;
				case MainProcesses.Patient:
					// Either answer selects the store. Only the storage key differs.
					if (data.ProcessModel is AddPatientModel)
					{
						AddPatientModel patientData = (AddPatientModel)data.ProcessModel;
						var doit2 = await page.ShowDialogWithIcon(title, msg, Images.MyStore);
						if (doit2)
						{
							MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
							Application.Current.Properties.Remove("currentSelectedStore");
						}
						else
						{
							MiscUtils.UpdateAppProperty("currentSelectedStore", JsonConvert.SerializeObject(data.currentSelectedStore));
						}
						patientData.SelectedStore = data.currentSelectedStore;
						NavController.SwitchPage(AccountController.ShowAddPatient(patientData), false, 1);
					}
					else if (data.ProcessModel is CreateAccountModel)
					{
						CreateAccountModel accountData = (CreateAccountModel)data.ProcessModel;
						var chooseFavorite = await page.ShowDialogWithIcon(title, msg, Images.MyStore);
						if (chooseFavorite)
						{
							MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
							Application.Current.Properties.Remove("currentSelectedStore");
							// Only accepting the favorite sets IsStoreSetToFavorite.
							accountData.IsStoreSetToFavorite = true;
						}
						else
						{
							MiscUtils.UpdateAppProperty("currentSelectedStore", JsonConvert.SerializeObject(data.currentSelectedStore));
						}
						accountData.SelectedStore = data.currentSelectedStore;
						// These flags make CreateAccountControl resume with a new store chosen and
						// the info step reopened.
						accountData.IsNewStoreSelected = true;
						accountData.IsGotSearchAddress = true;
						accountData.IsEnteredInfo = false;
						NavController.SwitchPage(await AccountController.CreateAccountControl(accountData), true, popCount);
					}
					break;
				default:
					// With no calling process, the store is saved only when the user accepts, and
					// the one-off key is left untouched. Declining stays on the page.
					var doit4 = await page.ShowDialogWithIcon(title, msg, Images.MyStore);
					if (doit4)
					{
						MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
						NavController.GoHome();
					}
					break;
			}
		}

		static public ContentPage ShowStoreSearch(StoreLocatorModel data = null)
		{
			// A null model is replaced by a fresh default, which is how GetNextPage starts a
			// search.
			data = data == null ? StoreLocatorModel.GetDefault() : data;
			return new StoreSearch(data);
		}

		static public void ShowStoreDetail(StoreLocatorModel data)
		{
			// No page is pushed while bSelectedForDetails is set.
			if (!data.bSelectedForDetails)
			{
				NavController.PushPage(new StoreDetails(data));
			}
		}

		static public ContentPage ShowStoreList(StoreLocatorModel data)
		{
			// A null model, a null list and an empty list all raise the same "No Stores!" alert.
			if (data == null || data.currentStoreList == null || data.currentStoreList.Length == 0)
				throw new UserException("Alert", "No Stores!");

			return new StoreList(data);
		}

		/// <summary>
		/// get stores near the given latitude/longitude
		/// </summary>
		/// <param name="latitude"></param>
		/// <param name="longitude"></param>
		/// <returns></returns>
		static public async Task<CompanyStore[]> GetStores(float latitude, float longitude)
		{
			var info = new StoreLookupInfo();
			info.fLatitude = latitude;
			info.fLongitude = longitude;
			// The locale is fixed to en-US whatever language the app shows.
			info.vcLocale = "en-US";
			var response = await webApi.Store.GetStores(info);
			if (response.error) throw new UserException("Error", response.errorMessage);
			else return response.data;
		}

		/// <summary>
		/// get stores for the given ZIP code
		/// </summary>
		/// <param name="vcZIPCode"></param>
		/// <returns></returns>
		static public async Task<CompanyStore[]> GetStoresByZip(string vcZIPCode)
		{
			var info = new StoreLookupInfo();
			info.vcZIPCode = vcZIPCode;
			info.vcLocale = "en-US";
			var response = await webApi.Store.GetStoresByZip(info);
			if (response.error) throw new UserException("Error", response.errorMessage);
			else return response.data;
		}

		static public async Task<CompanyStore[]> GetStoresByCurrentLocation()
		{
			try
			{
				// Only a cached last-known position is used; no new fix is requested. When that
				// position is null, the title depends on whether geolocation is enabled.
				if (CrossGeolocator.Current.IsGeolocationAvailable)
				{
					// Get GPS coordinates using cached positioning information
					var position = await CrossGeolocator.Current.GetLastKnownLocationAsync();
					if(position != null)
					{
						var result = await GetStores((float)position.Latitude, (float)position.Longitude);
						return result;
					}
					else if (CrossGeolocator.Current.IsGeolocationEnabled && position == null)
						throw new UserException(AppResources.Get("Network_Not_Available_Title"), AppResources.Get("Network_Not_Available_Message"));
					else
						throw new UserException(AppResources.Get("StoreSearch_CurrentLocation_ErrorTitle"), AppResources.Get("StoreSearch_CurrentLocation_ErrorMessage"));
				}
				else
					throw new UserException(AppResources.Get("StoreSearch_CurrentLocation_ErrorTitle"), AppResources.Get("StoreSearch_CurrentLocation_ErrorMessage"));
			}
			catch (Exception ex)
			{
				// Every exception is rewrapped here, including the UserExceptions thrown above.
				// The message is kept but the title becomes the location-error title. For example,
				// the network-unavailable case reaches the caller with its network message under
				// the location-error title.
				if(!string.IsNullOrEmpty(ex.Message))
					throw new UserException(AppResources.Get("StoreSearch_CurrentLocation_ErrorTitle"), ex.Message);

				throw new UserException(AppResources.Get("StoreSearch_CurrentLocation_ErrorTitle"), AppResources.Get("StoreSearch_CurrentLocation_ErrorMessage"));
			}
		}

		/// <summary>
		/// based on address do a forward geocode and get stores
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		static public async Task<CompanyStore[]> GetStoresByAddress(string address)
		{
			//do forward address
			var info = new AddressInfo() { vcAddress = address };

			var response = await webApi.Store.GetForwardGeocode(info);
			// Only a null data field is checked. Any returned lat and lng are passed to GetStores.
			if (response.data != null)
			{
				//now search for stores
				var list = await GetStores(response.data.lat, response.data.lng);
				return list;
			}
			
			throw new UserException("Alert", "Invalid address!");
		}

		static public StoreLocatorFilter[] GetFilters()
		{
			// Callers always get an array, never null: empty until filters are set.
			if (StoreLocatorFilters == null || StoreLocatorFilters.Length == 0)
				return new StoreLocatorFilter[0];
			return StoreLocatorFilters;
		}

		static public void SetFilters(StoreLocatorFilter[] filters)
		{
			StoreLocatorFilters = filters;
		}

		/// <summary>
		/// grab curr from app
		/// </summary>
		/// <returns></returns>
		static public CompanyStore TryGetCurrentStore()
		{
			CompanyStore store = null;

			try
			{
				string jsonString;
				// The one-off choice wins over the saved favorite when both exist. A
				// deserialization failure is logged and null is returned.
				if (Application.Current.Properties.ContainsKey("currentSelectedStore"))
				{
					jsonString = MiscUtils.GetAppStringProperty("currentSelectedStore");
					store = JsonConvert.DeserializeObject<CompanyStore>(jsonString);
				}
				else if (Application.Current.Properties.ContainsKey("selectStore"))
				{
					jsonString = MiscUtils.GetAppStringProperty("selectStore");
					store = JsonConvert.DeserializeObject<CompanyStore>(jsonString);
				}
			}
			catch (Exception ex)
			{
				Analytics.LogException(ex);
			}

			return store;
		}
	}
}

/*
 * Carries the state of a prescription transfer flow: step flags, the chosen store and store list,
 * the patient contact and an image-based transfer request. GetDefault seeds the chosen store from
 * cached application properties, the same way the refill and sign-up models do. TryCast turns an
 * untyped object back into a TransferModel.
 */
using System;
using Newtonsoft.Json;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    public class TransferModel
    {
        public bool IsFinishedSelectStore { get; set; }
        public bool IsFinishedPatientInfo { get; set; }
        public bool IsFinishedOldPharmacyInfo { get; set; }
        public bool IsStoreDetails { get; set; }
        public bool IsStoreSetToFavorite { get; set; }
        public bool IsSubmitted { get; set; }
        public CompanyStore selectedStoreForDetails { get; set; }
        public CompanyStore[] currentStoreList { get; set; }
        public TransferInfoWithImage ImageTransfer { get; set; }
        public string SearchAddress { get; set; }
        public CompanyStore SelectedStore { get; set; }
        public Boolean TransferAll { get; set; }
        public ContactInfo Contact { get; set; }

        public static TransferModel GetDefault()
        {
            var transfer = new TransferModel();

            // currentSelectedStore takes priority; selectStore is consulted only when the first
            // key is absent, not when it fails to parse.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("currentSelectedStore"))
            {
                try
                {
                    var store = MiscUtils.GetAppStringProperty("currentSelectedStore");
                    transfer.SelectedStore = JsonConvert.DeserializeObject<CompanyStore>(store);
                    transfer.IsFinishedSelectStore = true;
                }
                catch (System.Exception e)
                {
                    // On a parse failure, SelectedStore stays null and IsFinishedSelectStore stays
                    // false.
                    Analytics.LogException(e);
                }
            }
            else if (Xamarin.Forms.Application.Current.Properties.ContainsKey("selectStore"))
            {
                try
                {
                    var store = MiscUtils.GetAppStringProperty("selectStore");
                    transfer.SelectedStore = JsonConvert.DeserializeObject<CompanyStore>(store);
                    transfer.IsFinishedSelectStore = true;
                }
                catch (System.Exception e)
                {
                    Analytics.LogException(e);
                }
            }


            // Patient info always starts unfinished regardless of cached data.
            transfer.IsFinishedPatientInfo = false;

            return transfer;
        }

        public static TransferModel TryCast(object model)
        {
            try
            {
                // Casting null returns null without throwing, so only a value of another type
                // reaches the fallback.
                return (TransferModel)model;
            }
            catch (Exception e)
            {
                Analytics.LogException(e);

                return new TransferModel();
            }
        }

    }
}

/*
 * Carries the state of a refill flow between screens: step-completion flags, chosen stores, Rx
 * numbers, contact, pickup time and validation result. GetDefault builds a starting model from
 * values cached in the application properties. TryCast recovers a model from an untyped object and
 * falls back to a fresh one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.RxWebApi;

using System.Threading.Tasks;
using TorvaNia.Configs;

namespace TorvaNia.Base.Models
{
    public class RefillModel
    {
        // General
        public bool IsFinishedSelectStore { get; set; }
        public bool IsFinishedContact { get; set; }
        public bool IsFinishedRxNumber { get; set; }
        public bool IsFinishedPickupTime { get; set; }
        public bool IsFinishedReview { get; set; }
        public bool ShowAutofill { get; set; }
        public bool IsGotSearchAddress { get; set; }
        public bool IsStoreDetails { get; set; }
        public bool IsNewRefillStore { get; set; }
        public CompanyStore selectedStoreForDetails { get; set; }
        public CompanyStore[] currentStoreList { get; set; }
        public List<RxNumberInfo> RxNumbers { get; set; }
        public string SearchLocation { get; set; }
        public CompanyStore SelectedStore { get; set; }
        public CompanyStore NewRefillStore { get; set; }
        public ContactInfo Contact { get; set; }
        public DateTime PickupTime { get; set; }
        public bool DoctorAuth { get; set; }
        public bool AutoRefill { get; set; }
        public bool bFromBatchRefill { get; set; }
        public bool bTreatAsTransfer { get; set; }
        public String RefillResultError { get; set; }

        // For Prescribe Ready
        public ValidateRefillResultInfo ValidateResult { get; set; }


        public static async Task<RefillModel> GetDefault()
        {
            var refill = new RefillModel();

            // currentSelectedStore wins over selectStore. If it exists but fails to parse, the
            // other key is not tried and the store step stays unfinished.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("currentSelectedStore"))
            {
                try
                {
                    var store = MiscUtils.GetAppStringProperty("currentSelectedStore");
                    refill.SelectedStore = JsonConvert.DeserializeObject<CompanyStore>(store);
                    refill.IsFinishedSelectStore = true;
                }
                catch(Exception e)
                {
                    Analytics.LogException(e, "Refill_cached_currentStore");
                }
            }
            else if (Xamarin.Forms.Application.Current.Properties.ContainsKey("selectStore"))
            {
                try
                {
                    var store = MiscUtils.GetAppStringProperty("selectStore");
                    refill.SelectedStore = JsonConvert.DeserializeObject<CompanyStore>(store);
                    refill.IsFinishedSelectStore = true;
                }
                catch (Exception e)
                {
                    Analytics.LogException(e, "Refill_cached_currentStore");
                }
            }


            // Contact stays null unless lastName is cached; firstName is read alongside it without
            // its own key check.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("lastName"))
            {
                refill.Contact = new ContactInfo();
                refill.Contact.nvcLastName = MiscUtils.GetAppStringProperty("lastName");
                refill.Contact.nvcFirstName = MiscUtils.GetAppStringProperty("firstName");
            }


            // These three steps always start unfinished, whatever was cached.
            refill.IsFinishedRxNumber = refill.IsFinishedReview = refill.IsFinishedContact = false;

            return refill;
        }

        public static RefillModel TryCast(object info)
        {
            try
            {
                // A value of another type throws InvalidCastException here, but a null argument
                // casts to null without throwing, so callers can still receive null.
                return (RefillModel)info;
            }
            catch (Exception e)
            {
                Analytics.LogException(e, "Refill_trycast");

                // After logging, a blank model is returned so the flow can go on with default
                // values.
                return new RefillModel();
            }
        }
    }
}

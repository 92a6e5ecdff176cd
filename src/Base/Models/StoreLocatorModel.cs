/*
 * Defines a serializable store filter description and the state of a store-locator screen. That
 * state covers how the location was chosen, the found stores, the selected store, and which
 * process and model the screen serves.
 */
using System;
using Newtonsoft.Json;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.Models
{
    [Serializable]
    public struct StoreLocatorFilter
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string FriendlyName { get; set; }
        public bool HideDisplay { get; set; }
    }

    public class StoreLocatorModel
    {
        public bool isUseCurrentLocation { get; set; }
        public bool isUseZipcode { get; set; }
        public bool bGotAddress { get; set; }
        public bool bStoreSelected { get; set; }
        public bool bSelectedForDetails { get; set; }
        public CompanyStore currentSelectedStore { get; set; }
        public CompanyStore[] currentStoreList { get; set; }
        public MainProcesses Process { get; set; }
        /// <summary>
        /// Untyped so any flow's model can be carried here; RefillModel.TryCast or
        /// TransferModel.TryCast can turn it back.
        /// </summary>
        public Object ProcessModel { get; set; }


        /// <summary>
        /// Returns a model with every flag false and every reference null.
        /// </summary>
        public static StoreLocatorModel GetDefault()
        {
            var location = new StoreLocatorModel();
       
            return location;
        }
    }
}

/*
 * Declares how a flow controller supplies the next page for an AppProcess, plus enums naming the
 * home page styles and the pages of the transfer, refill, store locator and settings flows.
 */
using TorvaNia.Base.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    public interface IAppProcessController
    {
        /// <summary>
        /// Returns a Task, so the page may be produced after asynchronous work.
        /// </summary>
        Task<Page> GetNextPage(AppProcess process);
    }

    public enum HomePageStyle
    {
        StyleA,
        StyleB,
        StyleC
    }

    public enum TransferPages
    {
        PatientInfo,
        OldPharmacyInfo,
        PhotoReview,
        StoreSearch,
        StoreList,
        StoreDetail,
        Review,
        Submitted
    }

    public enum RefillPages
    {
        SelectStore,
        ContactInfo,
        RxNumbers,
        Scanner,
        Autofill,
        PickupTime,
        Review,
        Result,
        Locator,
        StoreList,
        StoreDetail
    }

    public enum StoreLocatorPages
    {
        StoreSearch,
        StoreList,
        StoreMap,
        StoreDetails
    }

    /// <summary>
    /// Pages of the settings flow that SettingsController opens.
    /// </summary>
    public enum SettingsPages
    {
        SMSLink
    }
}

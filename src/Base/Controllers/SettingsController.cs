using System;
using System.Threading.Tasks;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using TorvaNia.RxWebApi.Mockup;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// The settings pages beyond Settings itself: the SMS link set-up and its opt-out, sent to
    /// the server as Account/PDXSMSLinkSetupRequest.
    /// </summary>
    public static class SettingsController
    {
        static IWebApi WebApi = DependencyService.Get<IWebApi>() ?? new WebApiMockup();

        /// <summary>
        /// Opens the SMS link page in place of Settings.
        /// </summary>
        public static void InitSMSLink()
        {
            NavController.SwitchPage(new SettingsSMSLink());
        }

        public static async Task<ApiResponse<int>> SetupSMSLink(Guid idUserToken, string mobileNumber)
        {
            return await WebApi.Account.PDXSMSLinkSetupRequest(new SMSLinkInfo { idUserToken = idUserToken, IsEnabled = true, vcMobileNumber = mobileNumber });
        }

        public static async Task<ApiResponse<int>> DisableSMSLink(Guid idUserToken, string mobileNumber)
        {
            return await WebApi.Account.PDXSMSLinkSetupRequest(new SMSLinkInfo { idUserToken = idUserToken, IsEnabled = false, vcMobileNumber = mobileNumber });
        }

        /// <summary>
        /// Back from a settings page returns to Settings.
        /// </summary>
        public static async Task BackBtnClicked(SettingsPages currentPage)
        {
            NavController.SwitchPage(await AccountController.Validate(true));
        }
    }
}

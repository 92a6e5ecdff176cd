/*
 * Handles a logout step by ignoring the process and returning AccountController.Logout's login
 * page, built with both flags false.
 */
using System.Threading.Tasks;

using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    public class LogoutController : IAppProcessController
    {

        public async Task<Page> GetNextPage(AppProcess process)
        {
            //clear out the account data
            return AccountController.Logout();
        }

    }
}

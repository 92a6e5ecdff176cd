using System.Threading.Tasks;
using TorvaNia.Base.Models;

namespace TorvaNia.Base.Views.Home
{
    /// <summary>
    /// Home page contract that the menu forwards clicked items to.
    /// </summary>
    public interface IHomePage
    {

        /// <summary>
        /// Cleanup page and views/events
        /// </summary>
        /// <returns></returns>
        void CleanUp();

        /// <summary>
        /// Process the item from the menu image clicked
        /// </summary>
        /// <param name="item">Item that was clicked</param>
        Task ItemClicked(AppProcess item);

        /// <summary>
        /// Show an alert
        /// </summary>
        /// <param name="title">The title of the alert</param>
        /// <param name="message">The message in the alert</param>
        /// <param name="okBtnTitle">The text on the OK button</param>
        Task ShowAlert(string title, string message, string okBtnTitle = null);

        /// <summary>
        /// Show the device app rate dialog
        /// </summary>
        /// <returns>Answer response</returns>
        Task<int> ShowAppRateDialog();
    }
}

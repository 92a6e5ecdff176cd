using System;
using System.Threading.Tasks;
using TorvaNia.Base.Models;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// Side menu contract; show, hide and clicks should be checked against GetIsBusy so they do not
    /// overlap a running animation.
    /// </summary>
    public interface IMenu
    {
        /// <summary>
        /// Show the menu
        /// </summary>
        /// <returns></returns>
        Task ShowMenu();

        /// <summary>
        /// Hide the menu
        /// </summary>
        /// <param name="isAnimate"></param>
        /// <returns></returns>
        Task HideMenu(bool isAnimate = true);

        /// <summary>
        /// Item was clicked from the images
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        Task ItemClicked(AppProcess item);

        /// <summary>
        /// Update based on logged in state
        /// </summary>
        void UpdateLoggedInStatus();

        /// <summary>
        /// Get if the menu is currently in the middle of animating
        /// </summary>
        /// <returns></returns>
        bool GetIsBusy();

        /// <summary>
        /// Beginning show/hide animations
        /// </summary>
        event EventHandler<AnimateMenuEventArgs> BeginHide;

        /// <summary>
        /// Ending show/hide animations
        /// </summary>
        event EventHandler<AnimateMenuEventArgs> FinishedHide;

        /// <summary>
        /// Beginning show animations
        /// </summary>
        event EventHandler<AnimateMenuEventArgs> BeginShow;

        /// <summary>
        /// Ending show animations
        /// </summary>
        event EventHandler<AnimateMenuEventArgs> FinishedShow;
    }
}

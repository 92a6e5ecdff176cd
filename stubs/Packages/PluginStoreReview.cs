// Stand-in for Plugin.StoreReview: hands the app's store page (the Android one) to the phone, which prints it.
using System;

namespace Plugin.StoreReview
{
    /// <summary>
    /// Opens the store page where the user rates the app.
    /// </summary>
    public class StoreReviewImplementation
    {
        /// <summary>
        /// Filled by the phone stand-in: gets the store page URL to open (the phone prints it).
        /// </summary>
        public static Action<string> OpenPage { get; set; }

        public void OpenStoreReviewPage(string appId)
        {
            OpenPage?.Invoke($"market://details?id={appId}");
        }
    }
}

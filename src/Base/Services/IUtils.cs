namespace TorvaNia.Base.Services
{

    /// <summary>
    /// Contract for platform helpers; each platform supplies its own implementation, so callers
    /// depend only on this interface.
    /// </summary>
    public interface IUtils
    {


        /// <summary>
        /// Check to see if app is installed and launch if installed otherwise navigate to respect store
        /// </summary>
        /// <param name="appURL"></param>
        /// <param name="storeURL"></param>
        /// <returns>Only call is System.UriLunch fails</returns>
        System.Threading.Tasks.Task<bool> LaunchAppOrStore(string appURL, string storeURL);
    }
}

/*
 * Resolves the IAnalytics implementation from the Xamarin.Forms DependencyService on first use and
 * caches it; a null lookup isn't kept, so it repeats until one is registered.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    public class Diagnostics
    {
        static IAnalytics _Analytics;
        public static IAnalytics Analytics
        {
            get
            {
                if (_Analytics != null)
                    return _Analytics;

                return _Analytics = DependencyService.Get<IAnalytics>();
            }
        }
    }
}

using System.Threading.Tasks;
using Android.Content;
using TorvaNia.Base.Services;

namespace TorvaNia.Droid.Services
{
    /// <summary>
    /// IUtils on Android: opens an installed app by its package name, else its store page.
    /// </summary>
    public class AndroidUtils : IUtils
    {
        /// <summary>
        /// appURL is the app's package name. When no app of that name can be launched, the store
        /// URL is opened instead; a failure to open it throws to the caller.
        /// </summary>
        public Task<bool> LaunchAppOrStore(string appURL, string storeURL)
        {
            var context = Android.App.Application.Context;
            var intent = context.PackageManager.GetLaunchIntentForPackage(appURL)
                ?? new Intent(Intent.ActionView, Android.Net.Uri.Parse(storeURL));
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
            return Task.FromResult(true);
        }
    }
}

// Stand-in for the push service of the head (the one whose ua_* resources Resource.designer.cs
// names), which can't be had here: it has no push tokens, keeps the enabled switch in the app's
// preferences and logs the user it is given.
using System.Collections.Generic;
using Android.Util;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Essentials;

namespace TorvaNia.Droid.Services
{
    /// <summary>
    /// IPushHandler stand-in: no device is registered for push, so refills send no tokens.
    /// </summary>
    public class PushHandler : IPushHandler
    {
        const string EnabledKey = "PushNotificationsEnabled";

        public List<PushToken> PushTokens { get; } = new List<PushToken>();

        /// <summary>
        /// On until the user turns it off in Settings.
        /// </summary>
        public bool PushNotificationsEnabled
        {
            get { return Preferences.Get(EnabledKey, true); }
            set { Preferences.Set(EnabledKey, value); }
        }

        public void SetUser(string userId)
        {
            Log.Info(AndroidAnalytics.Tag, $"push user {userId ?? "(none)"}");
        }
    }
}

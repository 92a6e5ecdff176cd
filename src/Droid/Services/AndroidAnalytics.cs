using System;
using System.Collections.Generic;
using Android.Util;
using TorvaNia.Base.Services;

namespace TorvaNia.Droid.Services
{
    /// <summary>
    /// IAnalytics on Android: each event is a line in Android's log under the TorvaNia tag.
    /// </summary>
    public class AndroidAnalytics : IAnalytics
    {
        /// <summary>
        /// The log tag of the head's services.
        /// </summary>
        public const string Tag = "TorvaNia";

        public void LogInfo(string eventName, string message)
        {
            Log.Info(Tag, $"{eventName}: {message}");
        }

        public void LogException(Exception e, string context = null)
        {
            Log.Error(Tag, $"exception {context}: {e}");
        }

        public void TrackEvent(string eventName, Dictionary<string, object> properties)
        {
            Log.Info(Tag, $"event {eventName}: {string.Join(", ", properties ?? new Dictionary<string, object>())}");
        }

        public void SetCurrentScreen(string name, string fullName)
        {
            Log.Info(Tag, $"screen {name} ({fullName})");
        }

        public void SetUserInfo(string userId)
        {
            Log.Info(Tag, $"user {userId ?? "(none)"}");
        }
    }
}

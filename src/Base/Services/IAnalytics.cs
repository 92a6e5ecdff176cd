using System;
using System.Collections.Generic;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Analytics and crash reporting, supplied by the platform head through the DependencyService.
    /// </summary>
    public interface IAnalytics
    {
        void LogInfo(string eventName, string message);

        /// <summary>
        /// context names where the exception was caught; it may be null.
        /// </summary>
        void LogException(Exception e, string context = null);

        void TrackEvent(string eventName, Dictionary<string, object> properties);

        void SetCurrentScreen(string name, string fullName);

        /// <summary>
        /// A null user id clears the user after a logout.
        /// </summary>
        void SetUserInfo(string userId);
    }
}

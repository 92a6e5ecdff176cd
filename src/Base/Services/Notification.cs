/*
 * Describes a notification as a value: its title, its message, an action for confirming, string
 * key/value data and what to fetch.
 */
using System;
using System.Collections.Generic;

namespace TorvaNia.Base.Services
{
    public enum NotificationAction
    {
        None = 0,
        Navigate = 1
    }

    public enum NotificationFetch
    {
        None = 0,
        RefillStatus = 1
    }

    /// <summary>
    /// As a struct, a default instance has null strings and Data, with None for both enums.
    /// </summary>
    public struct Notification
    {
        public string Title;
        public string Message;
        public NotificationAction ConfirmAction;
        public Dictionary<string, string> Data;
        public NotificationFetch Fetch;
        
    }

    /// <summary>
    /// Flags, so services combine: UrbanAirship plus Firebase is 3.
    /// </summary>
    [Flags]
    public enum NotificationServices
    {
        None            = 0,
        UrbanAirship    = 1,
        Firebase        = 2
    }



}

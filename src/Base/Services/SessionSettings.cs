/*
 * Stores two session values through the Settings plugin's CrossSettings.Current, reading and
 * writing the store on each access with no local copy. ContactId reads as an empty string and
 * UseFingerPrint as true until a value has been saved.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TorvaNia.Base.Services
{
    public static class SessionSettings
    {
        static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        // Settings
        public static string ContactId
        {
            get { return AppSettings.GetValueOrDefault<string>("ContactId", string.Empty); }
            set { AppSettings.AddOrUpdateValue<string>("ContactId", value); }
        }

        public static bool UseFingerPrint
        {
            get { return AppSettings.GetValueOrDefault<bool>("UseFingerPrint", true); }
            set { AppSettings.AddOrUpdateValue<bool>("UseFingerPrint", value); }
        }
    }
}

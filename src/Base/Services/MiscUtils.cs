/*
 * Wraps the Xamarin.Forms Application.Current.Properties dictionary with an insert-or-replace
 * setter and typed getters that fall back to a default when the key is absent: an empty string,
 * false, or -1. It also opens the feedback channels from HomeController.CompanyInfo through
 * Device.OpenUri. Both feedback methods return false when the contact value is empty, or when
 * building or opening the URI throws (the exception is logged), so callers can try the next
 * channel.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Configs;
using static TorvaNia.Base.Services.Diagnostics;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    public static class MiscUtils
    {
        /// <summary>
        /// Assigns through the indexer when the key already exists and uses Add only for new keys,
        /// so a repeated key replaces the value rather than failing.
        /// </summary>
        public static void UpdateAppProperty(string key, object newValue)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = newValue;
            }
            else
            {
                Application.Current.Properties.Add(key, newValue);
            }
        }

        public static string GetAppStringProperty(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                return SafeConvert.ToString(Application.Current.Properties[key]);
            }

            return string.Empty;
        }

        public static bool GetAppBoolProperty(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                return SafeConvert.ToBool(Application.Current.Properties[key]);
            }

            return false;
        }

        public static int GetAppIntProperty(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                return SafeConvert.ToInt(Application.Current.Properties[key]);
            }

            // A missing key gives -1, which callers cannot tell apart from a stored -1.
            return -1;
        }

        public static bool LeaveFeedbackEmail()
        {
            if (string.IsNullOrEmpty(HomeController.CompanyInfo.feedbackEmail))
            {
                return false;
            }

            string email = HomeController.CompanyInfo.feedbackEmail;

            // The appended text starts with "&", so it extends a query already in the stored
            // address. The URL-encoded body holds several blank CRLF lines, then lines for the
            // device id, the platform joined to the app version, the production URL and the
            // production level.
            email += string.Format("&body=%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0AUDID:%20{0}%0D%0AVersion:%20{1}{2}%0D%0AApi:%20{3}%0D%0AProdLevel:%20{4}",
                    AppConfigs.BrandInfo.uidDeviceID, Device.RuntimePlatform, AppConfigs.BrandInfo.vcAppVersion, AppConfigs.ProductionUrl,
                    AppConfigs.ProductionLevel);
            
            try
            {
                // Both the Uri constructor (malformed or relative string) and the open call sit
                // inside the try, so either failure ends in false.
                Device.OpenUri(new Uri(email));
                return true;
            }
            catch(Exception exc)
            {
                Analytics.LogException(exc, null);
            }

            return false;
        }

        public static bool MakeFeedbackPhoneCall()
        {
            if (string.IsNullOrEmpty(HomeController.CompanyInfo.supportNumber))
            {
                return false;
            }

            try
            {
                // The stored support number is used as the whole URI, so it must already carry its
                // own scheme.
                Device.OpenUri(new Uri(HomeController.CompanyInfo.supportNumber));
                return true;
            }
            catch (Exception exc)
            {
                Analytics.LogException(exc, null);
            }

            return false;
        }
    }
}

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.i18n
{
    /// <summary>
    /// XAML markup extension giving the app text of a key: {Text:AppText Key} or
    /// {Text:AppText Text=Key}.
    /// </summary>
    [ContentProperty("Text")]
    public class AppText : IMarkupExtension
    {
        /// <summary>
        /// The key of the text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The version caption and the app's version, e.g. "Version 1.0.0".
        /// </summary>
        public string DisplayVersion
        {
            get { return $"{Get("Settings_Version")} {TorvaNia.Configs.AppConfigs.BrandInfo.vcAppVersion}"; }
        }

        /// <summary>
        /// The text of a key, or null when the key is unknown.
        /// </summary>
        public static string Get(string key)
        {
            return AppResources.Get(key);
        }

        /// <summary>
        /// The text comes from the key alone, so the service provider is not used and may be null.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Get(Text);
        }
    }
}

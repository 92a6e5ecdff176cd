using System.Resources;

namespace TorvaNia.Base.i18n
{
    /// <summary>
    /// The app's texts, read from the embedded AppResources.resx in the current UI culture.
    /// </summary>
    public static class AppResources
    {
        static readonly ResourceManager ResourceManager = new ResourceManager(typeof(AppResources));

        /// <summary>
        /// The caption screen readers give the banner's link label.
        /// </summary>
        public static string BannerImageCaption
        {
            get { return Get("BannerImageCaption"); }
        }

        /// <summary>
        /// The text of a key, or null when the key is unknown.
        /// </summary>
        public static string Get(string key)
        {
            return ResourceManager.GetString(key);
        }
    }
}

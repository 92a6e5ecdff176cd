namespace TorvaNia.Base.Models
{
    /// <summary>
    /// One entry of the brand's "openAppURLs" metadata: the app that the process with this
    /// ProcessKey (its Title) opens, and the store page used when that app is not installed.
    /// </summary>
    public class OpenAppURL
    {
        public string ProcessKey { get; set; }
        public string AndroidAppKey { get; set; }
        public string AndroidStoreURL { get; set; }
        public string IOSAppKey { get; set; }
        public string IOSStoreURL { get; set; }
    }
}

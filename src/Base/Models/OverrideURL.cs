namespace TorvaNia.Base.Models
{
    /// <summary>
    /// One entry of the brand's "overrideURLs" metadata: the URL that replaces the URL of the
    /// process with this ProcessKey (its Title).
    /// </summary>
    public class OverrideURL
    {
        public string ProcessKey { get; set; }
        public string URL { get; set; }
    }
}

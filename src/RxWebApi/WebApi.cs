/*
 * Builds one shared HttpClient and the seven API clients over it, choosing the server address from
 * static settings. ProductionUrl, StagingUrl, DebugUrl and ProductionLevel must be set before
 * construction. The constructor reads BaseUrl for each client, and BaseUrl throws when any of the
 * three URLs is empty. Dispose releases the shared client that all seven were given.
 */
using System;
using System.Net;
using System.Net.Http;

namespace TorvaNia.RxWebApi
{
    public class WebApi : IWebApi, IDisposable
    {
        public static string ProductionUrl = string.Empty;
        public static string StagingUrl = string.Empty;
        public static string DebugUrl = string.Empty;
        public static ApiProductionLevel ProductionLevel = ApiProductionLevel.Debug;

        /// <summary>
        /// All three URLs must be non-empty even though only one is returned. A ProductionLevel
        /// outside the three named values falls through to ProductionUrl.
        /// </summary>
        private static string BaseUrl
        {
            get
            {
                if (String.IsNullOrEmpty(ProductionUrl) ||
                    String.IsNullOrEmpty(StagingUrl) ||
                    String.IsNullOrEmpty(DebugUrl))
                {
                    throw new System.Exception("At least one of Rx API URLs is not specified!");
                }

                switch (ProductionLevel)
                {
                    case ApiProductionLevel.Debug:
                        return DebugUrl;
                    case ApiProductionLevel.Staging:
                        return StagingUrl;
                    case ApiProductionLevel.Production:
                    default:
                        return ProductionUrl;
                }
            }
        }

        public static string GetBaseUrlDomain()
        {
            var url = new Uri(BaseUrl);
            // Drops the first label only when the host has two or more dots: host a.b.c gives b.c
            // and a.b.c.d gives b.c.d, while b.c or a host with no dot comes back whole, because
            // IndexOf and LastIndexOf then agree.
            var part = url.Host.IndexOf('.');
            return (part == url.Host.LastIndexOf('.')) ? url.Host : url.Host.Substring(part + 1);
        }

        public WebApi()
        {
            // These are process-wide ServicePointManager settings, so every new WebApi resets them
            // for all HTTP traffic in the process. Debug also allows TLS 1.0 and 1.1.
            var protocol = (ProductionLevel == ApiProductionLevel.Debug) ?
                SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 :
                SecurityProtocolType.Tls12;

            ServicePointManager.SecurityProtocol = protocol;
            ServicePointManager.ServerCertificateValidationCallback += Certificates.ServerCertificateValidationCallback;

            HttpClient = new HttpClient(new HttpClientHandler());
            // Each client receives the URL that BaseUrl picks at this moment, so a later change to
            // ProductionLevel does not alter the string already handed over.
            Account = new Account(BaseUrl, HttpClient);
            Company = new Company(BaseUrl, HttpClient);
            Contact = new Contact(BaseUrl, HttpClient);
            Download = new Download(BaseUrl, HttpClient);
            Patient = new Patient(BaseUrl, HttpClient);
            Refill = new Refill(BaseUrl, HttpClient);
            Store = new Store(BaseUrl, HttpClient);
        }

        #region IDisposable Support

        public HttpClient HttpClient;
        public IAccount Account { get; }
        public ICompany Company { get; }
        public IContact Contact { get; }
        public IDownload Download { get; }
        public IPatient Patient { get; }
        public IRefill Refill { get; }
        public IStore Store { get; }

        private bool disposed = false;

        ~WebApi()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls no-ops. The HttpClient is released only on an
        /// explicit Dispose and never from the finalizer, where it may already have been finalized,
        /// and the field is cleared afterwards, although the clients were handed the same instance
        /// at construction.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (HttpClient != null)
                {
                    HttpClient.Dispose();
                    HttpClient = null;
                }

            }

            disposed = true;
        }

        #endregion IDisposable Support
    }
}

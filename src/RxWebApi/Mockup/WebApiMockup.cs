/*
 * Bundles one instance of each mockup service behind IWebApi, created once in the constructor and
 * exposed through get-only properties, so every read of a property returns the same object for the
 * lifetime of this WebApiMockup.
 */
namespace TorvaNia.RxWebApi.Mockup
{
    public class WebApiMockup : IWebApi
    {
        public WebApiMockup()
        {
            // Get-only auto-properties can be assigned only here, so the set of services is fixed
            // once construction ends.
            this.Account = new AccountMockup();
            this.Company = new CompanyMockup();
            this.Contact = new ContactMockup();
			this.Download = new DownloadMockup();
            this.Patient = new PatientMockup();
            this.Refill = new RefillMockup();
			this.Store = new StoreMockup();
        }

        public IAccount Account
        {
            get;
        }

        public ICompany Company
        {
            get;
        }

        public IContact Contact
        {
            get;
        }

		public IDownload Download
		{
			get;
		}

        public IPatient Patient
        {
            get;
        }

        public IRefill Refill
        {
            get;
        }

        public IStore Store
        {
            get;
        }
    }
}

/*
 * Implements IDownload with a single stub whose Get ignores the statement info and fileName and
 * returns a DownloadResult built from false and two empty strings.
 */
namespace TorvaNia.RxWebApi.Mockup
{
    #region Using Directives

    using global::TorvaNia.RxWebApi;

    using System;
    using System.Threading.Tasks;

	#endregion

	public class DownloadMockup : IDownload
	{
		public DownloadMockup()
		{
		}

		public async Task<DownloadResult> Get(PatientStatementInfo info, string fileName)
		{
			DownloadResult c = await Task<DownloadResult>.FromResult(
				new DownloadResult(false, "", ""));

			return c;
		}
	}
}

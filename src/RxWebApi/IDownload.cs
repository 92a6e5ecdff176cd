using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Downloading web data
    /// </summary>
    public interface IDownload
    {
        /// <summary>
        /// Saves a patient statement to fileName.
        /// </summary>
        Task<DownloadResult> Get(PatientStatementInfo info, string fileName);
    }
}

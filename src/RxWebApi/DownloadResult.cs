/*
 * Carries a download's outcome, saved file path and message, all set through one constructor but
 * still writable afterwards.
 */
namespace TorvaNia.RxWebApi
{
    public class DownloadResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string FilePath { get; set; }

        public DownloadResult(bool isSuccess, string filePath, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
            FilePath = filePath;
        }
    }
}

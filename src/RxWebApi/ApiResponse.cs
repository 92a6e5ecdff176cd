/*
 * Wraps every reply from the Rx web API as a success and error pair with a typed data payload, and
 * ErrorResponse builds the failure shape used when a call produces no usable reply.
 */
namespace TorvaNia.RxWebApi
{
    public class ApiResponse<T>
    {
        public bool success { get; set; }
        public bool error { get; set; }
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
        public string message { get; set; }
        public T data { get; set; }
        public bool retry { get; set; }
        public string metadata { get; set; }

        /// <summary>
        /// Example: ErrorResponse(500, "timeout") gives success false, error true and errorCode
        /// 500, and data is default(T), which is null for reference types and 0 for int.
        /// </summary>
        public static ApiResponse<T> ErrorResponse(int statusCode, string message)
        {
            return new ApiResponse<T>
            {
                success = false,
                error = true,
                errorCode = statusCode,
                errorMessage = message,
                message = null,
                data = default(T),
                retry = false,
                metadata = null
            };
        }
    }
}

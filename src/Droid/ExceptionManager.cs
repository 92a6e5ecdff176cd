using System;

namespace TorvaNia.Base
{
    /// <summary>
    /// Marks exceptions for ExceptionHandlerImp. A mark is kept in the exception's Data, so it
    /// travels with the exception.
    /// </summary>
    public static class ExceptionManager
    {
        /// <summary>
        /// The Data key of the mark; its value is true on an exception marked as an API
        /// connection error.
        /// </summary>
        public const string APIConnectionError = "APIConnectionError";

        public static void MarkExceptionAsAPIConnectionError(Exception e)
        {
            e.Data[APIConnectionError] = true;
        }
    }
}

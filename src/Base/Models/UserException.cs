/*
 * Exception whose title and message are meant for the user. TranslateException turns any exception
 * into a title and message pair for display.
 */
using System;
using TorvaNia.Base.i18n;

namespace TorvaNia.Base.Models
{
    public class UserException : Exception
    {
        public string Title { get; }
        public int TextAlignment { get; set; } = 0; //Left alignment default

        public UserException(string title, string message)
            : base(message)
        {
            Title = title;
        }

        public UserException(string title, string message, Exception innerException)
            : base(message, innerException)
        {
            Title = title;
        }

        public static void TranslateException(Exception e, out string title, out string message)
        {
            // Other exception types get generic localized error text instead of their own message.
            // Every exception's message and stack trace are still written to the console.
            if (e is UserException)
            {
                var ret = e as UserException;
                title = ret.Title;
                message = ret.Message;
            }
            else
            {
                title = AppResources.Get("Label_ErrorTitle");
                message = AppResources.Get("Label_InternalError");
            }

            System.Console.WriteLine(e.Message);
            System.Console.WriteLine(e.StackTrace);
        }
    }
}

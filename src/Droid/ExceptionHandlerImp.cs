/*
 * Reports Java I/O exceptions to ExceptionManager as API connection errors and returns true; any
 * other exception, or a call made during handling, returns false.
 */
using System;

using TorvaNia.Base;
using TorvaNia.Base.Services;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Widget;
using Android.Provider;
using Android.Telephony;
using Android.Views;

namespace TorvaNia.Base
{
    public class ExceptionHandlerImp
    {
        private static bool IsHandling { get; set; }

        public static bool Handle( Exception e )
        {
            // The static flag stops a nested call from recursing while one is in progress.
            if ( IsHandling )
                return false;

            IsHandling = true;

            if ( e is Java.IO.IOException )
            {
                ExceptionManager.MarkExceptionAsAPIConnectionError( e );
                IsHandling = false;
                return true;
            }

            // Cleared on both exits so later exceptions are checked again.
            IsHandling = false;

            return false;
        }
    }
}

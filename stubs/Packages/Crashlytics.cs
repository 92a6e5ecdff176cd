// Stand-in for Crashlytics (Fabric): the crash test throws, as the real one crashes the app.
using System;

namespace Crashlytics
{
    /// <summary>
    /// The crash reporter.
    /// </summary>
    public class Crashlytics
    {
        public static Crashlytics Instance { get; } = new Crashlytics();

        /// <summary>
        /// Throws, so an unhandled exception ends the app.
        /// </summary>
        public void Crash()
        {
            throw new InvalidOperationException("Crashlytics test crash");
        }
    }
}

// Stand-in for Android.App.Application.Context: the one Android call in shared code reads the app's package name.
namespace Android.App
{
    /// <summary>
    /// The running Android application.
    /// </summary>
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content
{
    /// <summary>
    /// The application context.
    /// </summary>
    public class Context
    {
        /// <summary>
        /// The app's id in the store; the phone stand-in may set another.
        /// </summary>
        public string PackageName { get; set; } = "com.torvania.app";
    }
}

// Stand-in for the message center of the same push service (see PushHandler.cs), which can't be
// had here: opening it logs that none is available.
using Android.Util;
using TorvaNia.Base.Services;

namespace TorvaNia.Droid.Services
{
    /// <summary>
    /// IMessageCenter stand-in: there is no message center to open.
    /// </summary>
    public class MessageCenter : IMessageCenter
    {
        public void OpenMessageCenter()
        {
            Log.Info(AndroidAnalytics.Tag, "message center: none is available in this build");
        }
    }
}

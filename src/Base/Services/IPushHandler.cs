using System.Collections.Generic;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Push notifications, supplied by the platform head through the DependencyService.
    /// </summary>
    public interface IPushHandler
    {
        /// <summary>
        /// The device's push tokens, sent with each refill so its status can be pushed back.
        /// </summary>
        List<PushToken> PushTokens { get; }

        bool PushNotificationsEnabled { get; set; }

        /// <summary>
        /// Ties the device to the logged-in user; null unties it after a logout.
        /// </summary>
        void SetUser(string userId);
    }
}

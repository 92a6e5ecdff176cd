// The phone stand-in: the services an Android head registers for the app through the
// DependencyService — analytics to the phone's log, push tokens, the Scandit-style scanner, app
// launching and the message center.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TorvaNia.Base.BarcodeScanner;
using TorvaNia.Base.BarcodeScannerRx;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.PhoneHost
{
    /// <summary>
    /// IAnalytics: each event is a line in phone.log in the data folder.
    /// </summary>
    internal sealed class PhoneAnalytics : IAnalytics
    {
        private readonly string path;

        public PhoneAnalytics(string dataFolder)
        {
            path = Path.Combine(dataFolder, "phone.log");
        }

        public void Write(string line)
        {
            lock (this)
            {
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {line}{Environment.NewLine}");
            }
        }

        public void LogInfo(string eventName, string message) => Write($"info {eventName}: {message}");

        public void LogException(Exception e, string context = null) => Write($"exception {context}: {e}");

        public void TrackEvent(string eventName, Dictionary<string, object> properties) =>
            Write($"event {eventName}: {string.Join(", ", properties ?? new Dictionary<string, object>())}");

        public void SetCurrentScreen(string name, string fullName) => Write($"screen {name} ({fullName})");

        public void SetUserInfo(string userId) => Write($"user {userId ?? "(none)"}");
    }

    /// <summary>
    /// IPushHandler: the phone's device token, made once and kept with the enabled flag in
    /// push.txt in the data folder.
    /// </summary>
    internal sealed class PhonePushHandler : IPushHandler
    {
        private readonly string path;
        private readonly PhoneAnalytics log;
        private readonly string token;
        private bool enabled;

        public PhonePushHandler(string dataFolder, PhoneAnalytics log)
        {
            this.log = log;
            path = Path.Combine(dataFolder, "push.txt");
            string[] kept = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            token = kept.Length > 0 ? kept[0] : Guid.NewGuid().ToString("N");
            enabled = kept.Length < 2 || bool.Parse(kept[1]);
            Save();
        }

        public List<PushToken> PushTokens => new List<PushToken> { new PushToken { vcPlatform = "Android", vcToken = token } };

        public bool PushNotificationsEnabled
        {
            get => enabled;
            set
            {
                enabled = value;
                Save();
            }
        }

        public void SetUser(string userId) => log.Write($"push user {userId ?? "(none)"}");

        private void Save() => File.WriteAllLines(path, new[] { token, enabled.ToString() });
    }

    /// <summary>
    /// IScannerRx: StartScan asks on the phone screen for a barcode image file and decodes it;
    /// a cancel ends the scan as cancelled. Like the Android scanner, it refuses to start without
    /// the licence key that Initialize gives.
    /// </summary>
    internal sealed class PhoneScannerRx : IScannerRx
    {
        private string appKey;

        public event ScanCompletedDelegate ScanCompleted;

        public void Initialize(string appKey, int[] symbologies, short[] lengthRange)
        {
            this.appKey = appKey;
        }

        public async void StartScan(Page parentPage, string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            if (string.IsNullOrEmpty(appKey))
            {
                throw new UserException(AppResources.Get("Label_ErrorTitle"), AppResources.Get("Label_ErrorBarcdoeNotInit"));
            }
            string barcode = await DeviceHooks.Scan();
            ScanCompleted?.Invoke(this, new ScannerResult(barcode, barcode == null));
        }
    }

    /// <summary>
    /// IUtils: prints the app it would open, or its store page.
    /// </summary>
    internal sealed class PhoneUtils : IUtils
    {
        private readonly Action<string> print;

        public PhoneUtils(Action<string> print)
        {
            this.print = print;
        }

        public Task<bool> LaunchAppOrStore(string appURL, string storeURL)
        {
            print($"[open app] {appURL} else {storeURL}");
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// IMessageCenter: prints that it would open the message center.
    /// </summary>
    internal sealed class PhoneMessageCenter : IMessageCenter
    {
        private readonly Action<string> print;

        public PhoneMessageCenter(Action<string> print)
        {
            this.print = print;
        }

        public void OpenMessageCenter() => print("[open] message center");
    }
}

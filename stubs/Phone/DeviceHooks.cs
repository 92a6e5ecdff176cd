// The phone stand-in: wires the device hooks of the package stand-ins (stubs/Packages) to the
// phone — camera, barcode scanner view, location, fingerprint, store page — and points their
// files at the phone's data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Settings;
using Plugin.StoreReview;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;

namespace TorvaNia.PhoneHost
{
    internal static class DeviceHooks
    {
        /// <summary>
        /// Raised when the user cancels a barcode prompt, which the scanner view ends silently.
        /// </summary>
        public static event Action ScanCancelled;

        /// <summary>
        /// Camera and scanner ask for an image file on the screen; the fingerprint reader asks
        /// yes or no; the location is the one the phone was given; the Store review page is
        /// opened through Device.OpenUri, which the phone prints.
        /// </summary>
        public static void Wire(Phone phone)
        {
            CrossSettings.FilePath = Path.Combine(phone.DataFolder, "Settings.json");
            SecureStorage.FilePath = Path.Combine(phone.DataFolder, "SecureStorage.json");
            CrossMedia.AskForPhotoFile = prompt => phone.Ask($"camera: {prompt} (file <path> or cancel)");
            ZXingScannerView.AskForImageFile = async prompt =>
            {
                string file = await phone.Ask($"scanner: {prompt} (file <path> or cancel)");
                if (file == null)
                {
                    ScanCancelled?.Invoke();
                }
                return file;
            };
            CrossFingerprint.AskYesNo = async reason => (await phone.Ask($"fingerprint: {reason} (answer yes or no)"))?.ToLowerInvariant() == "yes";
            StoreReviewImplementation.OpenPage = page => Xamarin.Forms.Device.OpenUri(new Uri(page));
        }

        /// <summary>
        /// The `location` command: the position the location service reports from now on.
        /// </summary>
        public static void SetLocation(double latitude, double longitude) =>
            CrossGeolocator.LastKnownPosition = new Position(latitude, longitude);

        /// <summary>
        /// Scans with the scanner view stand-in (which decodes the image files the user names);
        /// null when the user cancels.
        /// </summary>
        public static Task<string> Scan()
        {
            var done = new TaskCompletionSource<string>();
            var view = new ZXingScannerView();
            Action cancelled = () => done.TrySetResult(null);
            ScanCancelled += cancelled;
            view.OnScanResult += result => done.TrySetResult(result.Text);
            view.IsScanning = true;
            done.Task.ContinueWith(_ => ScanCancelled -= cancelled);
            return done.Task;
        }
    }
}

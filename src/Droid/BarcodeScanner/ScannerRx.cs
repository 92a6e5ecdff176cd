using Android.Content;
using ScanditBarcodePicker.Android;
using TorvaNia.Base.BarcodeScanner;
using TorvaNia.Base.BarcodeScannerRx;
using TorvaNia.Droid.BarcodeScanner;
using Xamarin.Forms;

[assembly: Dependency(typeof(ScannerRx))]
namespace TorvaNia.Droid.BarcodeScanner
{
    /// <summary>
    /// IScannerRx on Android: scans with the Scandit picker in ScanRxActivity. The activity reads
    /// its licence key and settings from Initialize and hands its outcome back through Result.
    /// </summary>
    public class ScannerRx : IScannerRx
    {
        /// <summary>
        /// The picker's settings; null until Initialize is given a licence key, and ScanRxActivity
        /// refuses to start without them.
        /// </summary>
        public static ScanSettings Settings { get; private set; }

        public static bool TorchEnabled = false;
        public static bool SwitchEnabled = false;

        /// <summary>
        /// Set by ScanRxActivity when a scan ends: raises ScanCompleted on the registered scanner,
        /// the global instance that the refill page listens to.
        /// </summary>
        public static ScannerResult Result
        {
            set
            {
                var scanner = (ScannerRx)DependencyService.Get<IScannerRx>(DependencyFetchTarget.GlobalInstance);
                scanner.ScanCompleted?.Invoke(scanner, value);
            }
        }

        public event ScanCompletedDelegate ScanCompleted;

        /// <summary>
        /// Gives ScanRxActivity the licence key and builds the settings: each symbology (a Scandit
        /// Barcode.Symbology* code) enabled with the symbol counts in lengthRange. Without a key no
        /// settings are built, so the activity keeps refusing to scan.
        /// </summary>
        public void Initialize(string appKey, int[] symbologies, short[] lengthRange)
        {
            ScanRxActivity.AppKey = appKey;
            if (string.IsNullOrEmpty(appKey))
            {
                return;
            }

            var settings = ScanSettings.Create();
            foreach (int symbology in symbologies)
            {
                settings.SetSymbologyEnabled(symbology, true);
                settings.GetSymbologySettings(symbology).SetActiveSymbolCounts(lengthRange);
            }
            Settings = settings;
        }

        /// <summary>
        /// Opens ScanRxActivity with the given text keys; the result arrives through ScanCompleted.
        /// </summary>
        public void StartScan(Page parentPage, string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            ScanRxActivity.SetText(titleTextKey, bodyTextKey);
            var context = Android.App.Application.Context;
            var intent = new Intent(context, typeof(ScanRxActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}

/*
 * Hosts a full-screen Scandit barcode picker that reads one code, then closes itself and hands the
 * outcome to ScannerRx.Result. Static fields carry the license key and the text resource keys in
 * from the caller, so they must be set before the activity starts. OnCreate applies the key and
 * builds the picker from ScannerRx.Settings with a custom overlay. OnResume starts scanning once
 * camera permission is held, asking for it on Android 6.0 and later. A scan stores the code data
 * with a false flag; back, the close button, the back arrow or a dialog cancel store an empty
 * string with a true flag.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using TorvaNia.Base;
using TorvaNia.Base.BarcodeScanner;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using ScanditBarcodePicker.Android;
using ScanditBarcodePicker.Android.Recognition;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RelativeLayout = Android.Widget.RelativeLayout;
using Color = Xamarin.Forms.Color;

namespace TorvaNia.Droid.BarcodeScanner
{
    [Activity(Label = "ScanRxActivity")]
    public class ScanRxActivity : Activity, IOnScanListener, IDialogInterfaceOnCancelListener
    {
        /// <summary>
        /// Request code matched in OnRequestPermissionsResult; callbacks with other codes go to the
        /// base class.
        /// </summary>
        const int CameraPermissionRequest = 0;

        private BarcodePicker barcodePicker;
        /// <summary>
        /// Starts true so a permission grant that arrives before the first OnResume does not start
        /// scanning; OnResume clears it and OnPause sets it again.
        /// </summary>
        private bool paused = true;
        /// <summary>
        /// Set once the user refuses the camera. It stops OnResume from asking again, because the
        /// permission dialog pauses and resumes the activity and would otherwise re-prompt after
        /// every denial. It resets only on a later grant or in a new instance.
        /// </summary>
        private bool deniedCameraAccess = false;
        /// <summary>
        /// Static, so keys given to SetText stay in force for later launches until they are
        /// replaced.
        /// </summary>
        private static string TitleTextKey = "BarcodeScanner_Title";
        private static string BodyTextKey = "BarcodeScanner_Instruction";
        /// <summary>
        /// Copied to ScanditLicense.AppKey in OnCreate, so it must be assigned before the activity
        /// is launched.
        /// </summary>
        public static string AppKey;

        /// <summary>
        /// Call before launching the activity; OnCreate passes both keys to AppResources to get the
        /// header title and the instruction text.
        /// </summary>
        public static void SetText(string titleTextKey, string bodyTextKey)
        {
            TitleTextKey = titleTextKey;
            BodyTextKey = bodyTextKey;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // set fullscreen
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            // The license key is set before InitializeAndStartBarcodeScanning constructs the
            // BarcodePicker.
            ScanditLicense.AppKey = AppKey;

            InitializeAndStartBarcodeScanning(TitleTextKey, BodyTextKey);
        }

        protected override void OnPause()
        {
            base.OnPause();
            GC.Collect();
            // Scanning stops whenever the activity leaves the foreground, and paused tells the
            // permission callback not to restart it.
            barcodePicker.StopScanning();
            paused = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            paused = false;

            // Before Android 6.0 the camera permission is granted at install, so scanning starts
            // at once. Later versions ask at runtime, and scanning then starts from
            // OnRequestPermissionsResult. After a denial nothing starts, and the user can only
            // close the scanner.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.Camera) != Permission.Granted)
                {
                    if (!deniedCameraAccess)
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, CameraPermissionRequest);
                    }
                }
                else
                {
                    barcodePicker.StartScanning();
                }
            }
            else
            {
                barcodePicker.StartScanning();
            }
        }

        public void OnCancel(IDialogInterface dialog)
        {
            barcodePicker.StopScanning();
            Finish();
            CancelScanner();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Finish();
            CancelScanner();
        }

        /// <summary>
        /// Records an empty code with the flag true, unlike DidScan, which stores the scanned data
        /// with the flag false.
        /// </summary>
        public void CancelScanner()
        {
            Finish();
            ScannerRx.Result = new ScannerResult(string.Empty, true);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == CameraPermissionRequest)
            {
                // An empty grantResults array, which Android returns when the request is
                // interrupted, is treated as a denial.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    deniedCameraAccess = false;
                    // start scanning once the permission has been granted
                    // (but not if we're only resuming this activity)
                    if (!paused)
                    {
                        barcodePicker.StartScanning();
                    }
                }
                else
                {
                    deniedCameraAccess = true;
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        void InitializeAndStartBarcodeScanning(string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            // ScannerRx.Settings must be filled in before this activity is launched; without it
            // the picker cannot be built, and a localized error is thrown instead.
            if (ScannerRx.Settings == null)
            {
                throw new UserException(AppResources.Get("Label_ErrorTitle"), AppResources.Get("Label_ErrorBarcdoeNotInit"));
            }

            barcodePicker = new BarcodePicker(this, ScannerRx.Settings);
            // Setup overlay
            SetupOverlay(titleTextKey, bodyTextKey);

            // Scan callbacks arrive in DidScan, and the picker becomes the activity's whole
            // content view.
            barcodePicker.SetOnScanListener(this);
            SetContentView(barcodePicker);
        }

        public void DidScan(IScanSession session)
        {
            // Only the first newly recognized code is used; callbacks that recognize nothing new
            // are ignored.
            if (session.NewlyRecognizedCodes.Count > 0)
            {
                Barcode code = session.NewlyRecognizedCodes[0];

                Console.WriteLine("barcode scanned: {0}, '{1}'", code.SymbologyName, code.Data);
                GC.Collect();

                // The session is halted first so no further codes arrive. The picker is then
                // stopped, the activity finished and the result stored, all on the UI thread.
                session.StopScanning();

                RunOnUiThread(() =>
                {
                    barcodePicker.StopScanning();
                    Finish();
                    ScannerRx.Result = new ScannerResult(code.Data, false);
                });
            }
        }

        /// <summary>
        /// Converts density-independent units to pixels and truncates the result: 60 dip at density
        /// 2.625 gives 157.5, returned as 157.
        /// </summary>
        private int ToPixel(float dip)
        {
            return (int)(dip * Resources.DisplayMetrics.Density);
        }

        private void SetupOverlay(string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            // Torch and camera-switch options are read from ScannerRx flags at the moment the
            // overlay is built.
            barcodePicker.OverlayView.SetTorchEnabled(ScannerRx.TorchEnabled);
            barcodePicker.OverlayView.SetCameraSwitchVisibility(ScannerRx.SwitchEnabled ? ScanOverlay.CameraSwitchAlways : ScanOverlay.CameraSwitchNever);
            barcodePicker.OverlayView.SetGuiStyle(0);

            var overlay = barcodePicker.OverlayView;

            //Header
            TextView title = new TextView(BaseContext);
            title.Text = AppResources.Get(titleTextKey);
            title.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
            // Colors and styles are fetched by key from the Xamarin.Forms application resources
            // and cast, so each key must be defined there with the matching type.
            title.SetTextColor(((Color)Xamarin.Forms.Application.Current.Resources["TitleBarLabelColor"]).ToAndroid());
            title.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);

            RelativeLayout.LayoutParams titlelblLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            titlelblLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            titlelblLayoutParams.AddRule(LayoutRules.CenterVertical);


            // Header for back button
            ImageView backImage = new ImageView(BaseContext);
            backImage.SetImageResource(Resource.Drawable.ic_back_white_24);

            RelativeLayout.LayoutParams backLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ToPixel(20));
            backLayoutParams.AddRule(LayoutRules.CenterInParent);

            // The back arrow sits in a padded, full-height layout, which makes the tap target
            // wider than the 20 dip icon and gives it an accessibility label.
            RelativeLayout backView = new RelativeLayout(BaseContext);
            backView.SetPadding(ToPixel(20), 0, ToPixel(20), 0);
            backView.ContentDescription = "back button";
            backView.ImportantForAccessibility = Android.Views.ImportantForAccessibility.Yes;

            RelativeLayout.LayoutParams backViewlblLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            backViewlblLayoutParams.AddRule(LayoutRules.AlignParentLeft);
            backViewlblLayoutParams.AddRule(LayoutRules.CenterVertical);

            // Add image to the RelativeLayout
            backView.AddView(backImage, backLayoutParams);
            backView.Click += (sender, e) =>
            {
                barcodePicker.StopScanning();
                Finish();
                CancelScanner();
            };

            // Header bar is 60 dip tall and pinned to the top of the overlay, with the title
            // centered and the back control on the left.
            RelativeLayout header = new RelativeLayout(BaseContext);
            header.SetBackgroundColor(((Color)Xamarin.Forms.Application.Current.Resources["TitleBarColor"]).ToAndroid());

            RelativeLayout.LayoutParams headerLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ToPixel(60));
            headerLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            headerLayoutParams.AddRule(LayoutRules.AlignParentTop);

            // Add title centered on the header bar
            header.AddView(title, titlelblLayoutParams);

            // Add back on the left of the bar
            header.AddView(backView, backViewlblLayoutParams);

            // header added to the overlay view
            overlay.AddView(header, headerLayoutParams);

            // A Forms BoxView carrying the shared instruction style is turned into a native view
            // by a Forms renderer. With a 60 dip top margin and 60 dip height, it fills the band
            // from 60 to 120 dip, directly under the header.
            var headerStyle = new BoxView();
            headerStyle.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BarcodeInstructionOverlayStyle"];
            var rd = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(headerStyle, Android.App.Application.Context);
            var rdView = rd.View;
            rd.Tracker.UpdateLayout();

            RelativeLayout.LayoutParams headerStyleLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ToPixel(60));
            headerStyleLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            headerStyleLayoutParams.AddRule(LayoutRules.AlignParentTop);
#pragma warning disable XA0001 // Find issues with Android API usage
            headerStyleLayoutParams.TopMargin = ToPixel(60);
#pragma warning restore XA0001 // Find issues with Android API usage


            overlay.AddView(rdView, headerStyleLayoutParams);

            TextView text = new TextView(BaseContext);
            text.Text = AppResources.Get(bodyTextKey);
            text.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
            text.SetTextColor(((Color)Xamarin.Forms.Application.Current.Resources["BarcodeInstructionColor"]).ToAndroid());

            RelativeLayout.LayoutParams lblLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lblLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            lblLayoutParams.AddRule(LayoutRules.AlignParentTop);
#pragma warning disable XA0001 // Find issues with Android API usage
            // An 80 dip top margin places the instruction text inside the styled band below the
            // header.
            lblLayoutParams.TopMargin = ToPixel(80);
#pragma warning restore XA0001 // Find issues with Android API usage

            // instruction label added to overlay
            overlay.AddView(text, lblLayoutParams);
            // Bottom Style
            var bottomStyle = new Xamarin.Forms.Button();
            // Close button is a styled Forms Button rendered natively and wired to the same cancel
            // path as the back arrow.
            bottomStyle.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BarcodeBottomButton"];
            bottomStyle.Text = AppResources.Get("Btn_CloseScanner");
            bottomStyle.Clicked += (sender, e) =>
            {
                barcodePicker.StopScanning();
                Finish();
                CancelScanner();
            };
            var rdBotton = Platform.CreateRendererWithContext(bottomStyle, global::Android.App.Application.Context);
            var rdBottonView = rdBotton.View;
            rdBotton.Tracker.UpdateLayout();

            // Width is 85 percent of the screen width in pixels, so a 1080 px wide screen gives
            // 918 px. The button is 45 dip high and sits 20 dip above the bottom edge.
            RelativeLayout.LayoutParams bottonLayoutParams = new RelativeLayout.LayoutParams((int)(Resources.DisplayMetrics.WidthPixels * 0.85), ToPixel(45));
            bottonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            bottonLayoutParams.AddRule(LayoutRules.AlignParentBottom);
#pragma warning disable XA0001 // Find issues with Android API usage
            bottonLayoutParams.BottomMargin = ToPixel(20);
#pragma warning restore XA0001 // Find issues with Android API usage


            overlay.AddView(rdBottonView, bottonLayoutParams);
        }
    }
}

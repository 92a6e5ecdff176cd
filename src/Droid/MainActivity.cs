using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using TorvaNia.Base;
using TorvaNia.Base.Services;
using TorvaNia.Configs;
using TorvaNia.Droid.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TorvaNia.Droid
{
    /// <summary>
    /// The app's start on Android: sets up the packages the shared code uses, registers what the
    /// shared code takes from the DependencyService (IScannerRx registers itself through
    /// ScannerRx's attribute) and loads the app.
    /// </summary>
    [Activity(Label = "TorvaNia", Theme = "@style/Theme.MaterialComponents.Light.NoActionBar", MainLauncher = true, Exported = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // An exception that ExceptionHandlerImp handles does not end the app.
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) => e.Handled = ExceptionHandlerImp.Handle(e.Exception);

            // Plugin.Media and Plugin.Permissions (which Plugin.Geolocator asks) find the current
            // activity through Xamarin.Essentials; Plugin.Fingerprint through Plugin.CurrentActivity.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Plugin.Fingerprint.CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            global::Xamarin.FormsMaps.Init(this, savedInstanceState);
            global::ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // The controllers read IWebApi in static initializers, so everything is registered
            // before the app is created.
            WebApi.ProductionUrl = AppConfigs.ProductionUrl;
            WebApi.StagingUrl = AppConfigs.StagingUrl;
            WebApi.DebugUrl = AppConfigs.DebugUrl;
            WebApi.ProductionLevel = AppConfigs.ProductionLevel;
            DependencyService.RegisterSingleton<IWebApi>(new WebApi());
            DependencyService.RegisterSingleton<IAnalytics>(new AndroidAnalytics());
            DependencyService.RegisterSingleton<IPushHandler>(new PushHandler());
            DependencyService.RegisterSingleton<IUtils>(new AndroidUtils());
            DependencyService.RegisterSingleton<IMessageCenter>(new MessageCenter());

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

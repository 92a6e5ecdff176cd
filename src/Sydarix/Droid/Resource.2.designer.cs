#pragma warning disable 1591

namespace TorvaNia.Sydarix.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource {
        static Resource() {
            global::Xamarin.Android.Crashlytics.ResourceIdManager.UpdateIdValues();
        }
    }
}
#pragma warning restore 1591

using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    public partial class PrescriptionHistoryItem : ContentView
    {
        #region Bindable Properties

        /// <summary>
        /// The default record is created once here and shared by every control until a binding sets
        /// its own; two-way binding pushes edits back to the page.
        /// </summary>
        public static BindableProperty PrescriptionProperty =
            BindableProperty.Create(nameof(Prescription), typeof(PatientProfileHistory),
                typeof(PrescriptionItem), new PatientProfileHistory(), BindingMode.TwoWay);
        #endregion
    }
}

/*
 * An Android renderer that inflates the PatternValidation layout into a LinearLayout and sets that
 * wrapper as its native control.
 */
using Android.Content;
using Android.Views;

using Xamarin.Forms;

using Xamarin.Forms.Platform.Android;

namespace TorvaNia.Droid.Services.PatternAuthentication
{
    public class PatternValidationRenderer : ViewRenderer
    {
        public PatternValidationRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            // Only the first attach, when no element was previously set, builds the native view;
            // later element changes keep it.
            if (e.OldElement == null)
            {
                Android.Widget.LinearLayout rootView = new Android.Widget.LinearLayout(Context);
                LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
                Android.Views.View view = inflater.Inflate(Resource.Layout.PatternValidation, null, false);
                rootView.AddView(view);
                SetNativeControl(rootView);
            }
        }
    }
}

/*
 * A Xamarin.Forms view that exposes a settable PatternValidation through Control.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.Services.PatternAuthentication
{
    public class PatternValidationView : View
    {
        public PatternValidation Control { get; set; }
    }
}

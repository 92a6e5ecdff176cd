using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A Picker that a platform renderer draws with a border; in shared code it is a plain Picker.
    /// </summary>
    public class BorderedPicker : Picker
    {
    }
}

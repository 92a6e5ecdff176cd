/*
 * ViewCell whose layout is loaded from its XAML by InitializeComponent.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    public partial class AutofillRxCell : ViewCell
    {

        public AutofillRxCell()
        {
            InitializeComponent();
        }

    }
}

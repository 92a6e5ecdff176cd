/*
 * Code-behind for a Xamarin.Forms cell whose content is built from its paired XAML by
 * InitializeComponent.
 */
using TorvaNia.Base.UIControls.PatientListCellConverter;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    public partial class PatientListCell : ViewCell
    {
        public PatientListCell()
        {
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TorvaNia.Base.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RefillReview : BasePage
	{
		/// <summary>
		/// Page layout and bindings come from the compiled XAML markup.
		/// </summary>
		public RefillReview ()
		{
			InitializeComponent ();
           
		}
	}
}

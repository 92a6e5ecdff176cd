/*
 * Xamarin.Forms content view that exposes a click command and a company store as bindable
 * properties, so its XAML layout can bind to them.
 */
using Xamarin.Forms;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using static TorvaNia.Base.Services.Images;



namespace TorvaNia.Base.UIControls
{
	public partial class NewRefillStoreView : ContentView
	{
		/// <summary>
		/// No default value is given, so ClickCommand stays null until it is set or bound.
		/// </summary>
		public static readonly BindableProperty ClickCommandProperty =
			BindableProperty.Create("ClickCommand", typeof(Command), typeof(NewRefillStoreView));

		/// <summary>
		/// The default CompanyStore is created once, in the static initializer, so every view whose
		/// Store is never set shares that one instance.
		/// </summary>
		public static readonly BindableProperty StoreProperty =
			BindableProperty.Create("Store", typeof(CompanyStore), typeof(NewRefillStoreView), new CompanyStore());

		public Command ClickCommand
		{
			get => (Command)GetValue(ClickCommandProperty);
			set => SetValue(ClickCommandProperty, value);
		}

		public CompanyStore Store
		{
			get => (CompanyStore)GetValue(StoreProperty);
			set => SetValue(StoreProperty, value);
		}

		public NewRefillStoreView() => InitializeComponent();
	}
}

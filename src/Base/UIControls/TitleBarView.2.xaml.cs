using TorvaNia.Base;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
	/// <summary>
	/// A standard control to display an Android-like app header bar. This title bar is meant to reserve a set
	/// area near window top to display something like a screen title, and dedicate a set area on the left and
	/// right to display controls like a back button, and a screen menu button.
	/// </summary>
	/// <remarks>
	/// <para>
	/// To configure the contents of the left and right reserved title bar areas, simply place the controls
	/// you wish to see into the title bar area, like in the sample below.
	/// </para>
	/// </remarks>
	/// <example>
	/// Title bar example:
	/// <code lang="CS">
	/// var titleBar = new TitleBarView {
	/// 	TitleBarLeftArea = new Button { Text = "Left" },
	/// 	TitleBarRightArea = new Button { Text = "Right" }
	/// };
	/// </code>
	/// </example> 
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TitleBarView : ContentView
	{
		public TitleBarView()
		{
			InitializeComponent();
			// Replaces the XAML OnPlatform height (20 on iOS, 0 on Android). It must follow
			// InitializeComponent, which creates StatusBar.
			StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
		}

		/// <summary>
		/// Each slot setter replaces the slot's current content. The left and right slots are fixed
		/// at 50 units wide, and the centre takes the rest.
		/// </summary>
		public View TitleBarLeftArea
		{
			get { return TitleBarLeftAreaContainer.Content; }
			set { TitleBarLeftAreaContainer.Content = value; }
		}

		public View TitleBarCenterArea
		{
			get { return TitleBarCenterAreaContainer.Content; }
			set { TitleBarCenterAreaContainer.Content = value; }
		}

		public View TitleBarRightArea
		{
			get { return TitleBarRightAreaContainer.Content; }
			set { TitleBarRightAreaContainer.Content = value; }
		}
	}
}

/*
 * Builds a tappable banner image that binds to the BindingContext's ImageSource, ImageDesc and
 * ImageLink. A hidden label holds the link text. The tap handler reads the link from that label,
 * logs an analytics event and opens it as a URI.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using System;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
	public class BannerView : ContentView
	{
		#region Constructors
		public BannerView()
		{
			// The label stays invisible; it only carries the bound link and its accessibility
			// caption.
			var label = new Label
			{
				IsVisible = false,
				Style = (Style)Application.Current.Resources["BaseLabel"]
			};

			label.SetValue(AutomationProperties.NameProperty, AppResources.BannerImageCaption);
			label.SetValue(AutomationProperties.HelpTextProperty, AppResources.BannerImageCaption);
			label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

			// The height follows the screen width times HomeController.BannerRatio, and Fill
			// stretches the image to that box.
			var image = new Image
			{
				HeightRequest = Screen.Width * HomeController.BannerRatio,
				Aspect = Aspect.Fill
			};

			label.SetBinding(Label.TextProperty, "ImageLink");
			image.SetBinding(Image.SourceProperty, "ImageSource");
			image.SetBinding(AutomationProperties.HelpTextProperty, "ImageDesc");
			image.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

			var imgTap = new TapGestureRecognizer();
			imgTap.Tapped += (s, e) =>
			{
				// An empty or unbound link makes taps do nothing.
				if (!string.IsNullOrEmpty(label.Text))
				{
					Analytics.LogInfo("Banner_image_clicked", "Banner image clicked");
					Device.OpenUri(new Uri(label.Text));
				}
			};
			image.GestureRecognizers.Add(imgTap);

			var sl = new StackLayout
			{
				VerticalOptions = LayoutOptions.Fill,
				Children =
				{
					image,
					label
				}
			};

			Content = sl;
		}
		#endregion
	}
}

/*
 * Shows a banner carousel with page dots beneath it, both bound to the Pages and CurrentPage of a
 * BannerCarouselViewModel. The constructor waits in the background for a known screen width, then
 * builds the view on the main thread. If the company has no pages, the content collapses to zero
 * height. Otherwise a new view model becomes the binding context and RebuildLayout builds the
 * layout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorvaNia.Base;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.ViewModels;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Controllers;

namespace TorvaNia.Base.UIControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BannerCarouselView : ContentView
	{
		public static readonly BindableProperty IsBottomDateProperty =
		   BindableProperty.Create("IsBottomDate", typeof(bool), typeof(bool), false);

		public static readonly BindableProperty IsCustomPipProperty =
		   BindableProperty.Create("IsCustomPip", typeof(bool), typeof(bool), false);

		public bool IsBottomDate
		{
			get { return (bool)GetValue(IsBottomDateProperty); }
			set { SetValue(IsBottomDateProperty, value); }
		}

		public bool IsCustomPip
		{
			get { return (bool)GetValue(IsCustomPipProperty); }
			set { SetValue(IsCustomPipProperty, value); }
		}

		private BannerCarouselViewModel viewModel;

		private StackLayout layout;

		public BannerCarouselView()
		{
			InitializeComponent();

			// Polls every 10 ms off the UI thread, because RebuildLayout derives the frame height
			// from Screen.Width, and that width is not positive until the screen has been
			// measured.
			Task.Run(() =>
			{
				while (Screen.Width <= 0)
				{
					System.Threading.Thread.Sleep(10);
				}

				Device.BeginInvokeOnMainThread(() => LoadView());

			});
		}

		private void LoadView()
		{
			if (HomeController.CompanyInfo.Pages == null || HomeController.CompanyInfo.Pages.Count == 0)
				Content.HeightRequest = 0;
			else
			{
				viewModel = new BannerCarouselViewModel();
				BindingContext = viewModel;

				RebuildLayout();
			}
		}

		private SliceImageView CreateBannerCarousel()
		{
			var control = new SliceImageView
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				ItemTemplate = new DataTemplate(typeof(BannerView)),
			};
			control.SetBinding(SliceImageView.ItemsSourceProperty, "Pages");
			// Two-way, so swiping the carousel writes CurrentPage back to the view model, and the
			// dots bound to the same property follow it.
			control.SetBinding(SliceImageView.SelectedItemProperty, "CurrentPage", BindingMode.TwoWay);
			return control;
		}

		private void RebuildLayout()
		{

			try
			{
				layout = new StackLayout { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Start };
				var banner = CreateBannerCarousel();
				var dots = CreatePageDotsContainer();
				layout.Children.Add(banner);
				layout.Children.Add(dots);

				var frame = new AbsoluteLayout();
				// The banner height scales with the screen width, plus a fixed 30; for example, a
				// width of 400 and a ratio of 0.5 gives 230.
				frame.HeightRequest = Screen.Width * HomeController.BannerRatio + 30;
				frame.Children.Add(layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
				Content = frame;
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown, and Content is assigned only on success,
				// so the previous content stays in place.
				Analytics.LogException(ex);
			}
		}

		private View CreatePageDotsContainer()
		{
			var layout = new StackLayout();
			layout.Children.Add(CreateDots());
			return layout;
		}

		private View CreateDots()
		{

			SliceDotView dots;
			if (IsCustomPip)
			{
				dots = new SliceDotView
				{
					DotColor = (Color)Application.Current.Resources["CustomPipColor"],
					DotBackgroundColor = (Color)Application.Current.Resources["CustomPipBackgroundColor"],
				};
			}
			else
			{
				dots = new SliceDotView();
			}
			dots.SetBinding(SliceDotView.ItemsSourceProperty, "Pages");
			dots.SetBinding(SliceDotView.SelectedItemProperty, "CurrentPage");
			return dots;
		}

		private View CreateDateTempLabel()
		{
			// The leading spaces in the format string are printed as literal padding, and the
			// background is half-transparent white.
			Label label = new Label() { Text = DateTime.Now.ToString("    dddd MMMM dd") };
			label.BackgroundColor = new Color(1, 1, 1, .5);

			if (IsBottomDate)
			{
				label.Style = (Style)Application.Current.Resources["BannerDateTempLabelStyleB"];
				label.Margin = new Thickness(0, 0, 10, 0);
			}
			else
			{
				label.Style = (Style)Application.Current.Resources["BannerDateTempLabelStyle"];
			}
			return label;
		}
	}
}

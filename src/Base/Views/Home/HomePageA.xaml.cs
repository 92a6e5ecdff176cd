/*
 * Builds the home screen: a two-column grid of menu tiles from HomeController, a side menu opened
 * from the title bar, and modal alert, dialog and rating popups. OnAppearing does the setup once,
 * in this order: popup hooks for the spinner, the tile grid, then the side menu. Tapping a tile
 * logs the click and starts its process through NavController. For some action types, that launch
 * runs inside ShowActivityIndicator, which turns failures into alerts. Each popup method fills its
 * popup through ThreadsControl.EnsureUIThread and then awaits the popup's answer.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;


namespace TorvaNia.Base.Views.Home
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePageA : ContentPage, IHomePage
	{
		/// <summary>
		/// Guards OnAppearing so setup runs only on the first appearance; otherwise each return to
		/// this page would add another grid and register the menu and popup handlers again.
		/// </summary>
		private bool Initialized;
		/// <summary>
		/// Assigned in SetUpSideMenu during the first OnAppearing; CleanUp relies on it being set
		/// by then.
		/// </summary>
		IMenu SideIMenu;

		public HomePageA()
		{
			Console.WriteLine("##Home Page A Ctor##");
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);

			//Set main View Position and size
			AbsoluteLayout.SetLayoutFlags(titleBarA, AbsoluteLayoutFlags.None);
			// With flags None, bounds are absolute units: for Screen.Height 800 and TopAreaHeight
			// 100, the title bar covers y 0–100 and the content wrapper starts at y 100 with
			// height 700.
			AbsoluteLayout.SetLayoutBounds(titleBarA, new Rectangle(0.0, 0, Screen.Width, Screen.TopAreaHeight));

			AbsoluteLayout.SetLayoutFlags(MainContentWrapper, AbsoluteLayoutFlags.None);
			AbsoluteLayout.SetLayoutBounds(MainContentWrapper, new Rectangle(0.0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight));
			Console.WriteLine("##End Home Page A Ctor##");
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (Initialized)
				return;

			Initialized = true;
			// SetUpSideMenu comes last and reads titleBarA, which InitializeComponent has already
			// created in the constructor.
			SetupActivityIndicator();
			LoadPage();
			SetUpSideMenu();
		}

		public void LoadPage()
		{
			// The spinner is set visible and hidden within the same synchronous call, with no
			// await between them.
			ActivitySpinner.IsVisible = true;

			Grid menu = GenerateMenuGrid();
			MainContent.Children.Add(menu);
			ActivitySpinner.IsVisible = false;
		}

		/// <summary>
		/// Lays tiles out two per row, left then right; Children.Add takes the column before the
		/// row. An odd last tile spans both columns. For example, 5 tiles fill rows 0 and 1 in
		/// pairs, and the fifth tile sits alone in row 2 across both columns.
		/// </summary>
		public Grid GenerateMenuGrid()
		{
			var menuItems = HomeController.GetHomeMenuItems();

			Grid grid = new Grid()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 10,
				ColumnSpacing = 10
			};

			// Top padding is 15 only when the company has no Pages; otherwise the top edge gets 0
			// and the other sides keep 15.
			if (HomeController.CompanyInfo.Pages == null || HomeController.CompanyInfo.Pages.Count == 0)
				grid.Padding = new Thickness(15.0);
			else
				grid.Padding = new Thickness(15.0, 0, 15.0, 15.0);
			
			// Two equal star columns split the width evenly between left and right tiles.
			grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
			grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});

			int row = 0;
			// placed counts tiles added so far: an even count opens a new row in the left column,
			// and an odd count fills the right column and moves row on.
			int placed = 0;

			// A non-empty custom order decides both which tiles appear and their sequence. Titles
			// that match no menu item are skipped and do not advance placed.
			if (ProcessControllerFactory.CustomMenuAOrder != null
				&& ProcessControllerFactory.CustomMenuAOrder.Count > 0)
			{
				foreach (string menuItem in ProcessControllerFactory.CustomMenuAOrder)
				{
					// FindIndex returns the first item with that title, so a title listed twice in
					// the order places the same item twice.
					int menuItemIndex = menuItems.FindIndex(a => a.Title == menuItem);
					if (menuItemIndex >= 0)
					{
						AppProcess processItem = menuItems[menuItemIndex];
						if (placed % 2 == 0)
						{
							grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
							// This is compared with the number of titles in the order list that
							// match a menu item, i.e. the tiles that will be placed.
							if (placed + 1 == ProcessControllerFactory.CustomMenuAOrder.Count(t => menuItems.Exists(a => a.Title == t)))
							{
								View menuItemView = GetMenuItemView(processItem);
								grid.Children.Add(menuItemView, 0, row);
								Grid.SetColumnSpan(menuItemView, 2);
							}
							else
							{
								grid.Children.Add(GetMenuItemView(processItem), 0, row);
							}
						}
						else
						{
							grid.Children.Add(GetMenuItemView(processItem), 1, row);
							row++;
						}
						placed++;
					}
				}
			}
			else
			{
				foreach (AppProcess processItem in menuItems)
				{
					if (placed % 2 == 0)
					{
						grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
						// With 3 items: item 0 goes left in row 0; item 1 goes right and row
						// becomes 1; item 2 opens row 1 and, since 2 + 1 == 3, spans both columns.
						// An empty list yields a grid with no rows.
						if (placed + 1 == menuItems.Count)
						{
							View menuItemView = GetMenuItemView(processItem);
							grid.Children.Add(menuItemView, 0, row);
							Grid.SetColumnSpan(menuItemView, 2);
						}
						else
						{
							grid.Children.Add(GetMenuItemView(processItem), 0, row);
						}
					}
					else
					{
						grid.Children.Add(GetMenuItemView(processItem), 1, row);
						row++;
					}
					placed++;
				}
			}
			return grid;
		}

		public View GetMenuItemView(AppProcess item)
		{
			Frame ItemView = new Frame();
			ItemView.VerticalOptions = LayoutOptions.Fill;
			ItemView.HorizontalOptions = LayoutOptions.Fill;
			ItemView.Padding = 10;
			ItemView.HeightRequest = 65;
			ItemView.HasShadow = false;
			// The casts need these application resources to exist with the Color and Style types;
			// the style and size values fix a 65-unit rounded tile.
			ItemView.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["HomeAItemBackgroundColor"];
			ItemView.CornerRadius = 10;


			StackLayout itemStack = new StackLayout();
			itemStack.VerticalOptions = LayoutOptions.CenterAndExpand;
			itemStack.HorizontalOptions = LayoutOptions.CenterAndExpand;

			// A non-empty CustomLabel wins; otherwise the text comes from the localized resource
			// key "HomeMenu_" plus the item's Title.
			string label = !string.IsNullOrEmpty(item.CustomLabel) ?
				item.CustomLabel : i18n.AppResources.Get("HomeMenu_" + item.Title);
			Image imgIcon = new Image
			{
				Source = item.ImageSource,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 35
			};
			itemStack.Children.Add(imgIcon);
			Label labelView = new Label
			{
				Text = label,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Style = (Style)Xamarin.Forms.Application.Current.Resources["HomeAItemLabelStyle"]
			};
			itemStack.Children.Add(labelView);

			ItemView.Content = itemStack;

			TapGestureRecognizer tap = new TapGestureRecognizer();
			// Each tile's handler captures its own item, so a tap starts the process of the tile
			// tapped.
			tap.Tapped += async (s, e) =>
			{
				await ItemClicked(item);
			};

			// The same label serves as the tile's accessible name and help text.
			ItemView.SetValue(AutomationProperties.NameProperty, label);
			ItemView.SetValue(AutomationProperties.HelpTextProperty, label);
			ItemView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

			ItemView.GestureRecognizers.Add(tap);
			return ItemView;
		}

		/// <summary>
		/// Returning true consumes the hardware back button, so this page is not popped.
		/// </summary>
		protected sealed override bool OnBackButtonPressed()
		{
			return true;
		}

		/// <summary>
		/// Being async void, callers cannot await it; the menu's login status is refreshed only
		/// after HideMenu completes.
		/// </summary>
		public async void CleanUp()
		{
			ActivitySpinner.IsVisible = false;
			await SideIMenu.HideMenu(NavController.IsAtHome);
			SideIMenu.UpdateLoggedInStatus();
		}

		public async Task ItemClicked(AppProcess item)
		{
			System.Console.WriteLine("HomePage item clicked: " + item.Title);
			Analytics.LogInfo("HomePage_Clicked", "Home Page menu " + item.Title + " clicked");
			// Only action types that NavController flags go through the spinner wrapper, which
			// also turns failures into an alert; otherwise an exception from StartAProcess leaves
			// ItemClicked to the tap handler.
			if (NavController.IsShowActivityIndicatorProcess(item.ActionType))
			{
				await ShowActivityIndicator(async () =>
				{
					await NavController.StartAProcess(item);
				});
			}
			else
			{
				await NavController.StartAProcess(item);
			}
		}

		public void SetUpSideMenu()
		{
			SideIMenu = HomeController.GetSideMenu();
			SideIMenu.FinishedHide += (object sender, AnimateMenuEventArgs e) =>
			{
				// The side menu becomes visible when a show begins and hidden only after a hide
				// finishes, so the hide animation stays on screen.
				SideMenu.IsVisible = false;
			};
			SideIMenu.BeginShow += (object sender, AnimateMenuEventArgs e) =>
			{
				SideMenu.IsVisible = true;
			};
			// TransitionMenu is subscribed to both BeginShow and BeginHide, so MainContent slides
			// together with the menu in both directions.
			SideIMenu.BeginShow += TransitionMenu;
			SideIMenu.BeginHide += TransitionMenu;

			SideMenu.Content = (ContentView)SideIMenu;
			TapGestureRecognizer tap = new TapGestureRecognizer();
			tap.Tapped += async (s, e) =>
			{
				// Taps are ignored while the menu reports busy, so a show and a hide never
				// overlap.
				if (SideIMenu.GetIsBusy())
					return;

				// SideMenu's visibility serves as the open/closed state that decides which way to
				// toggle.
				if (SideMenu.IsVisible)
					await SideIMenu.HideMenu(true);
				else
					await SideIMenu.ShowMenu();
			};

			// The gesture goes on the parent of TitleBarRightArea, making the whole container the
			// tap target; the cast requires that parent to be a View.
			View tapView= (View) titleBarA.TitleBarRightArea.Parent;
			tapView.GestureRecognizers.Add(tap);
			tapView.SetValue(AutomationProperties.NameProperty, "menu list button");
			tapView.SetValue(AutomationProperties.HelpTextProperty,"menu list button");
			tapView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
		}

		async void TransitionMenu(object sender, AnimateMenuEventArgs args)
		{
			// When animated, MainContent jumps to the From offset and then eases to the To offset
			// over Duration milliseconds; without animation it snaps straight to To.
			if (args.Animate)
			{
				MainContent.TranslationX = args.FromX;
				MainContent.TranslationY = args.FromY;
				await MainContent.TranslateTo(args.ToX, args.ToY, args.Duration, Easing.SinInOut);
			}
			else
			{
				MainContent.TranslationX = args.ToX;
				MainContent.TranslationY = args.ToY;
			}
		}

		private void SetupActivityIndicator()
		{
			// Any alert or dialog that shows hides the spinner, so a popup is never left covered
			// by it.
			AlertPopup.AlertShowed += delegate (object source, EventArgs args)
			{
				hideActivityIndicator();
			};
			DialogPopup.DialogShowed += delegate (object source, EventArgs args)
			{
				hideActivityIndicator();
			};
		}

		private void showActivityIndicator()
		{
			ThreadsControl.EnsureUIThread(() =>
			{
				ActivitySpinner.IsVisible = true;
			});
		}

		private void hideActivityIndicator()
		{
			ThreadsControl.EnsureUIThread(() =>
			{
				ActivitySpinner.IsVisible = false;
			});
		}

		/// <summary>
		/// Off the main thread, the work is posted with InvokeOnMainThreadAsync and awaited. The
		/// returned task then completes after the action has run.
		/// </summary>
		public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
		{
			// Off the main thread the call is marshalled with InvokeOnMainThreadAsync, so the
			// spinner and action always start on the main thread.
			if (ThreadsControl.IsOnMainThread)
				await showActivityIndicator(a, alertTitle);
			else
				await Device.InvokeOnMainThreadAsync(async () => await showActivityIndicator(a, alertTitle));
		}

		/// <summary>
		/// The spinner is hidden here only on failure; after a successful action it stays up until
		/// CleanUp or a shown popup hides it.
		/// </summary>
		private async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
		{
			try
			{
				showActivityIndicator();
				await a();
			}
			catch (UserException e)
			{
				Analytics.LogException(e);
				hideActivityIndicator();
				// A caller-supplied alertTitle overrides the exception's own title.
				alertTitle = alertTitle ?? e.Title;
				await ShowAlert(alertTitle, e.Message);
			}
			catch (Exception e)
			{
				Analytics.LogException(e);
				hideActivityIndicator();
				string title;
				string message;
				// UserException.TranslateException supplies the title and message shown for
				// exceptions that are not UserException.
				UserException.TranslateException(e, out title, out message);
				alertTitle = alertTitle ?? title;
				await ShowAlert(alertTitle, message);
			}
		}

		public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null,
			string noBtnTitle = null)
		{
				ThreadsControl.EnsureUIThread(() =>
				{
					// Reset clears the popup's previous content before Set fills it; the answer is
					// then awaited outside the UI-thread block.
					this.DialogPopup.Reset();
					Label messageLabel = new Label();
					messageLabel.Text = message;
					messageLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"];
					messageLabel.HorizontalTextAlignment = TextAlignment.Center;
					this.DialogPopup.Set(title, messageLabel, yesBtnTitle, noBtnTitle);
				});

			bool answer = await DialogPopup.GetAnswer();
			return answer;
		}

		public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null,
			string noBtnTitle = null)
		{
				ThreadsControl.EnsureUIThread(() =>
				{
					this.DialogPopup.Reset();
					this.DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
				});

			bool answer = await DialogPopup.GetAnswer();
			return answer;
		}

		public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null,
			string noBtnTitle = null)
		{
				ThreadsControl.EnsureUIThread(() =>
				{
					this.DialogPopup.Reset();

					Label messageLabel = new Label();
					messageLabel.Text = message;
					messageLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"];
					messageLabel.HorizontalTextAlignment = TextAlignment.Center;
					this.DialogPopup.SetWithIcon(title, messageLabel, imageSource, yesBtnTitle, noBtnTitle);
				});

			bool answer = await DialogPopup.GetAnswer();
			return answer;
		}

		public async Task<int> ShowAppRateDialog()
		{
				ThreadsControl.EnsureUIThread(() =>
				{
					this.RateAppPopup.Set();
				});

			// The integer answer comes straight from RateAppPopup and is returned unchanged.
			int answer = await RateAppPopup.GetAnswer();
			return answer;
		}

		public async Task ShowAlert(string title, string message,
			string okBtnTitle = null)
		{
				ThreadsControl.EnsureUIThread(() =>
				{
					this.AlertPopup.Reset();
					Label messageLabel = new Label();
					messageLabel.Text = message;
					messageLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"];
					messageLabel.HorizontalTextAlignment = TextAlignment.Center;
					this.AlertPopup.Set(title, messageLabel, okBtnTitle);
				});

			// The task completes only once AlertPopup.WaitAnswer completes, so callers awaiting
			// ShowAlert resume after the alert is dismissed.
			await AlertPopup.WaitAnswer();
		}

		public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
		{
				ThreadsControl.EnsureUIThread(() =>
				{
					this.AlertPopup.Reset();
					Label messageLabel = new Label();
					messageLabel.Text = message;
					messageLabel.Style = (Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"];
					messageLabel.HorizontalTextAlignment = TextAlignment.Center;
					this.AlertPopup.SetWithIcon(title, messageLabel, imageSource, okBtnTitle);
				});

			await AlertPopup.WaitAnswer();
		}

		public async Task ShowAlert(string title, View messageView, string okBtnTitle = null)
		{
				ThreadsControl.EnsureUIThread(() =>
				{
					this.AlertPopup.Reset();
					this.AlertPopup.Set(title, messageView, okBtnTitle);
				});

			await AlertPopup.WaitAnswer();
		}
	}
}

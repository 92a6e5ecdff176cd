/*
 * A tabbed page that lets the user switch between a store list and a store map, with an optional
 * collapsible panel of filter checkboxes above them. The constructor fetches the filter
 * definitions and sizes FiltersChecked to match them. SetupProcess then picks the title and layout
 * from the process, and LoadFilterHeight, LoadCheckboxesView, LoadStoreListView and
 * LoadStoreMapView build the parts in that order. FiltersChecked is shared state: checkbox
 * handlers write it and GetFilters reads it to push lowercase filter names to both views.
 * areFiltersVisible records whether the panel is expanded, and OnFilterClicked flips it and runs
 * ShowFilters or HideFilters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using TorvaNia.Base.Services;
using TorvaNia.Base.Models;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.UIControls;
using CheckBox = TorvaNia.Base.UIControls.CheckBox;
using TorvaNia.Base.i18n;

namespace TorvaNia.Base.Views
{
	public partial class StoreList : BasePageTabbed
	{
		/// <summary>
		/// Model given to the constructor; its Process picks the title and filter setup, and its
		/// currentStoreList feeds both views.
		/// </summary>
		StoreLocatorModel Data;
		/// <summary>
		/// Created by LoadStoreListView; UpdateStoreFilters calls it, so that method must not run
		/// before it exists.
		/// </summary>
		StoreListView StoreListViewCtrl;
		/// <summary>
		/// Created by LoadStoreMapView and refreshed alongside the list control in
		/// UpdateStoreFilters.
		/// </summary>
		StoreMapView StoreMapViewCtrl;

		/// <summary>
		/// Filter definitions; FiltersChecked holds one flag per filter at the same index.
		/// </summary>
		StoreLocatorFilter[] Filters;
		bool[] FiltersChecked {get; set;}
		/// <summary>
		/// True while the checkbox grid is expanded; OnFilterClicked changes it before starting the
		/// matching animation.
		/// </summary>
		bool areFiltersVisible {get; set;}

		/// <summary>
		/// Static, so every StoreList instance passes the same tab labels and icons to the base
		/// constructor.
		/// </summary>
		static TabbedButtonsModel TabbedButtonsInfo = new TabbedButtonsModel 
		{
			Button1Text = "View as list",
			Button1LogoOn = Images.TabListOn,
			Button1LogoOff = Images.TabListOff,
			Button2Text = "View as map",
			Button2LogoOn = Images.TabMapOn,
			Button2LogoOff = Images.TabMapOff
		};

		string title;
		/// <summary>
		/// Duration in milliseconds for each translate animation in ShowFilters and HideFilters.
		/// </summary>
		uint animateDuration = 150;
		/// <summary>
		/// Height of the expanded filter panel set by LoadFilterHeight; it stays 0 when there are
		/// no filters.
		/// </summary>
		int FilterHeight;
		StoreLocatorPages PageID = StoreLocatorPages.StoreList;

		public StoreList (StoreLocatorModel data) : base(TabbedButtonsInfo)
		{
			Data = data;
			InitializeComponent();

			// Filters must be loaded before SetupProcess, which reads Filters.Length and writes
			// FiltersChecked.
			Filters = StoreLocatorController.GetFilters();
			FiltersChecked = new bool[Filters.Length];

			SetupProcess();

			TitleBar.TitleBarText = title;

			LoadFilterHeight();
			LoadCheckboxesView();
			LoadStoreListView();
			LoadStoreMapView();
			// Sends the initially checked filter names, such as a forced pharmacy filter, to both
			// views.
			UpdateStoreFilters();

			TabButtons.Button1Clicked += (source, args) => {
				StoreListView.IsVisible = true;
				StoreMapView.IsVisible = false;
			};

			TabButtons.Button2Clicked += (source, args) => {
				StoreListView.IsVisible = false;
				StoreMapView.IsVisible = true;
			};
		}

		void SetupProcess() {
			bool isFilterVisible = false;
			bool forcePharmacy = false;

			// Refill, Transfer and Patient pre-check the pharmacy filter and keep the panel
			// hidden; any other process shows the panel only when at least one filter exists.
			switch (Data.Process) {
				case MainProcesses.Refill: {
					title = "Refill Rx";
					forcePharmacy = true;
					break;
				}

				case MainProcesses.Transfer: {
					title = "Transfer Rx";
					forcePharmacy = true;
					break;
				}

				case MainProcesses.Patient: {
					title = AppResources.Get("CreateAccount_Title");
					forcePharmacy = true;
					break;
				}

				default: {
					title = "Store List";
					isFilterVisible = (Filters.Length > 0);
					break;
				}
			}
				
			// Setup filters
			if (isFilterVisible) {
				// The panel starts collapsed to an 80-unit band holding the show/hide button; the
				// list and map start below it and fill 80% of the screen minus that band, so a
				// height of 600 gives 480 - 80 = 400.
				areFiltersVisible = false;

				AbsoluteLayout.SetLayoutBounds(CheckboxesView, new Rectangle(0, 0, Screen.Width, 80));
				AbsoluteLayout.SetLayoutBounds(Divider, new Rectangle(0, 78, Screen.Width, 3));
				AbsoluteLayout.SetLayoutBounds(StoreListView, new Rectangle(0, 80, Screen.Width, Screen.Height * 0.8 - 80));
				AbsoluteLayout.SetLayoutBounds(StoreMapView, new Rectangle(0, 80, Screen.Width, Screen.Height * 0.8 - 80));

			} else {
				// Without a panel, the views start 5 units from the top and lose 15 units of
				// height instead of 80.
				CheckboxesView.IsVisible = false;
				AbsoluteLayout.SetLayoutBounds(CheckboxesView, new Rectangle(0, 0, 0, 0));
				AbsoluteLayout.SetLayoutBounds(StoreListView, new Rectangle(0, 5, Screen.Width, Screen.Height * 0.8 - 15));
				AbsoluteLayout.SetLayoutBounds(StoreMapView, new Rectangle(0, 5, Screen.Width, Screen.Height * 0.8 - 15));
			}
				
			// Force filter for processes
			if (forcePharmacy) {
				// Only the first filter named "pharmacy" (any case) is checked. The return just
				// ends the method, which is safe because this is its last step; if no name
				// matches, nothing is checked.
				for (int i = 0; i < Filters.Length; i++) {
					if (Filters[i].Name.ToLower() == "pharmacy") {
						FiltersChecked[i] = true;
						return;
					}
				}
			}
		}

		public void LoadFilterHeight() {
			
			int filterCount = Filters.Length;

			if (filterCount == 0)
				return;

			// Base of 60 plus a per-filter row height that grows as the screen narrows; a width of
			// 320 with 3 filters gives 60 + 80 * 3 = 300.
			if (Screen.Width < 300) {
				FilterHeight = 60 + 100 * filterCount;
			} else if (Screen.Width < 350) {
				FilterHeight = 60 + 80 * filterCount;
			} else {
				FilterHeight = 60 + 60 * filterCount;
			}

			// If the panel would exceed 80% of the screen height, it is cut to 75%; a height of
			// 500 with 8 filters at width 400 gives 540 > 400, so 375.
			if (FilterHeight > Screen.Height * 0.8) {
				FilterHeight = SafeConvert.ToInt(Screen.Height * 0.75);
			}
		}

		public void LoadCheckboxesView() {
			
			if (Filters.Length > 0) {
				// Filter header grid
				Grid grid = new Grid {
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength(44, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(44, GridUnitType.Absolute) }
						},
					RowDefinitions = {
						new RowDefinition { Height = new GridLength(45, GridUnitType.Star) }
						},
					VerticalOptions = LayoutOptions.FillAndExpand,
					Style = (Style)Application.Current.Resources["StoreListHeaderStyle"]
				};

				// Checkboxes
				for (int i = 0; i < Filters.Length; i++) {
					
					// Filter i sits in grid row i * 2, and the odd row before it holds a 1-unit
					// gray separator spanning all three columns; for example, i = 2 puts the
					// separator in row 3 and the filter in row 4.
					int pos = i * 2;

					if (i > 0) {
						grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
						grid.Children.Add(new BoxView {
							BackgroundColor = Color.Gray
						}, 0, 3, pos - 1, pos);
						grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Star) });
					}

					// A filter without a FriendlyName gets a localized label built from an intro
					// text and a resource key made from its Name.
					string filterDescription = (String.IsNullOrEmpty(Filters[i].FriendlyName)) ? AppResources.Get("StoreFilterLabelIntro") + " " + AppResources.Get("StoreFilterLabel_" + Filters[i].Name) : Filters[i].FriendlyName;

					// Logo column
					var logo = new Image {
						Source = Filters[i].Icon,
						WidthRequest = 20,
						Margin = new Thickness(0, 10, 0, 0)
					};
					StackLayout logoLayout = new StackLayout ();
					logoLayout.Children.Add(logo);
					// The logo carries the filter description as its accessible name so screen
					// readers announce the row.
					logoLayout.SetValue(AutomationProperties.NameProperty, filterDescription);
					logoLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

					grid.Children.Add(logoLayout, 0, pos);

					// Label column
					StackLayout labelLayout = new StackLayout {
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand
					};
					labelLayout.Children.Add(new Label {
						Style = (Style)Application.Current.Resources ["StoreFilterLabelStyle"],
						VerticalTextAlignment = TextAlignment.Center,
						Text = filterDescription
					});
					grid.Children.Add(labelLayout, 1, pos);

					// Checkbox control
					var checkbox = new CheckBox();
					checkbox.SetValue(AutomationProperties.NameProperty, filterDescription);
					checkbox.SetValue(AutomationProperties.HelpTextProperty, "Double tap to check or uncheck");
					checkbox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

					// Starts from FiltersChecked so a filter forced by SetupProcess shows as
					// checked.
					checkbox.Checked = FiltersChecked[i];
					// Copies the loop variable so each handler updates its own filter index rather
					// than the final value of i.
					int idx = i;
					checkbox.ValueChanged += (source, args) => {
						// Stores the new state, then refreshes both the list and the map with the
						// updated set of checked names.
						FiltersChecked[idx] = ((CheckBox)source).Checked;
						UpdateStoreFilters();
					};
					grid.Children.Add(checkbox, 2, pos);
				}

				// Add filters to main checkboxes view
				CheckboxesView.Children.Add(grid);

				// Add show/hide button
				var FilterButton = new Button {
					Text = AppResources.Get("StoreFilter_ShowButtonLabel"),
					WidthRequest = Screen.Width,
					Style = (Style)Application.Current.Resources ["FilterShowHideButtonStyle"]
				};

				// The Task returned by OnFilterClicked is not awaited by the click handler.
				FilterButton.Clicked += (s, e) => OnFilterClicked(FilterButton);
				FilterButton.SetValue (AutomationProperties.NameProperty, AppResources.Get("StoreFilter_ShowButtonLabel"));
				FilterButton.SetValue (AutomationProperties.HelpTextProperty, "Double tap to expand filters");
				FilterButton.SetValue (AutomationProperties.IsInAccessibleTreeProperty, true);
				
				CheckboxesView.Children.Add(FilterButton);

				// The grid is Children[0] of CheckboxesView, and ShowFilters and HideFilters
				// toggle it by that index, so it must stay the first child.
				grid.IsVisible = areFiltersVisible;

			} else {
				// No filters to show
				CheckboxesView.IsVisible = false;
			}			
		}

		public async Task ShowFilters() {
			CheckboxesView.TranslationY = 0;
			CheckboxesView.Children [0].IsVisible = true;
			StoreListView.TranslationY = 0;
			StoreMapView.TranslationY = 0;

			// The panel is placed so its bottom edge sits at 80 (top at 80 - FilterHeight), then
			// everything slides down by FilterHeight - 80; with FilterHeight 300 it starts at -220
			// and moves down 220.
			AbsoluteLayout.SetLayoutBounds(CheckboxesView, new Rectangle(0, -FilterHeight + 80, Screen.Width, FilterHeight));
			AbsoluteLayout.SetLayoutBounds(Divider, new Rectangle(0, 78, Screen.Width, 3));

			await Task.WhenAll(new Task[] {
				CheckboxesView.TranslateTo(0, FilterHeight - 80, animateDuration, Easing.SinIn),
				Divider.TranslateTo(0, FilterHeight - 80, animateDuration, Easing.SinIn),
				StoreListView.TranslateTo(0, FilterHeight - 80, animateDuration, Easing.SinIn),
				StoreMapView.TranslateTo(0, FilterHeight - 80, animateDuration, Easing.SinIn),
			});

			// Resized only after the slide, so the views shrink to 80% of the screen minus
			// FilterHeight while their translation still offsets them downward.
			AbsoluteLayout.SetLayoutBounds(StoreListView, new Rectangle(0, 80, Screen.Width, GetMapViewHeight(FilterHeight)));
			AbsoluteLayout.SetLayoutBounds(StoreMapView, new Rectangle(0, 80, Screen.Width, GetMapViewHeight(FilterHeight)));
		}

		public async Task HideFilters() {
			// The views grow back to the collapsed height before sliding up, the reverse of the
			// order used in ShowFilters.
			AbsoluteLayout.SetLayoutBounds(StoreListView, new Rectangle(0, 80, Screen.Width, GetMapViewHeight(80)));
			AbsoluteLayout.SetLayoutBounds(StoreMapView, new Rectangle(0, 80, Screen.Width, GetMapViewHeight(80)));

			await Task.WhenAll(new Task[] {
				CheckboxesView.TranslateTo(0, 0, animateDuration, Easing.SinIn),
				Divider.TranslateTo(0, 0, animateDuration, Easing.SinIn),
				StoreListView.TranslateTo(0, 0, animateDuration, Easing.SinIn),
				StoreMapView.TranslateTo(0, 0, animateDuration, Easing.SinIn)
			});

			// The grid is hidden and the panel bounds return to the 80-unit band only after the
			// animation ends.
			CheckboxesView.Children [0].IsVisible = false;
			AbsoluteLayout.SetLayoutBounds(CheckboxesView, new Rectangle(0, 0, Screen.Width, 80));
			AbsoluteLayout.SetLayoutBounds(Divider, new Rectangle(0, 78, Screen.Width, 3));

		}

		public async Task OnFilterClicked(Button filterButton) {
			if (areFiltersVisible) {
				filterButton.Text = AppResources.Get("StoreFilter_ShowButtonLabel");
				filterButton.SetValue (AutomationProperties.NameProperty, AppResources.Get("StoreFilter_ShowButtonLabel"));
				filterButton.SetValue (AutomationProperties.HelpTextProperty, "Double tap to expand filters");
				areFiltersVisible = false;
				await HideFilters();
			} else {
				filterButton.Text = AppResources.Get("StoreFilter_HideButtonLabel");
				filterButton.SetValue (AutomationProperties.NameProperty, AppResources.Get("StoreFilter_HideButtonLabel"));
				filterButton.SetValue (AutomationProperties.HelpTextProperty, "Double tap to collapse filters");
				areFiltersVisible = true;
				await ShowFilters();
			}
		}

		/// <summary>
		/// The default of 80 is the collapsed band height; passing FilterHeight gives the space
		/// left when the panel is expanded.
		/// </summary>
		double GetMapViewHeight(int filterHeight = 80) {
			return (Screen.Height * 0.8 - filterHeight);
		}
			
		public string[] GetFilters() {
			// The indexed Where overload pairs each filter with its flag; when nothing is checked
			// the result is an empty array.
			var checkedFilters = Filters.Where((f, i) => FiltersChecked[i]);
			return checkedFilters.Select(f => f.Name.ToLower()).ToArray ();
		}

		public void UpdateStoreFilters() {
			string[] checkedFilters = GetFilters();

			StoreListViewCtrl.UpdateStoreFilters(checkedFilters);
			StoreMapViewCtrl.UpdateStoreFilters(checkedFilters);
		}

		public void LoadStoreListView() {
			
			// Scroll instruction
			StoreListView.Children.Add (new StackLayout {
				Children = {
					new Label { 
						Text = AppResources.Get("StoreList_ScrollInstruction"),
						Style = (Style)Application.Current.Resources ["ScrollLabel"]
					}
				}
			});
				
			// Column header grid
			StoreListView.Children.Add (new Grid {
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) },
					new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) }
				},
				RowDefinitions = {
					new RowDefinition { Height = new GridLength(18, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
				},
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
				Style = (Style)Application.Current.Resources["StoreListHeaderStyle"],
				Children = {
					{ new Label {
							Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"],
							Text = "Miles"
						}, 0, 0 },
					{ new Label {
							Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"],
							Text = "Address"
						}, 1, 0 },
					{ new Label {
							Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"],
							Text = "Features" 
						}, 2, 4, 0, 1 },
					{ new BoxView {
						BackgroundColor = Color.DarkGray
						}, 0, 4, 1, 2 }
				}
			});

			// Store list
			StoreListViewCtrl = new StoreListView(Data, Data.currentStoreList, GetFilters());
			StoreListView.Children.Add(StoreListViewCtrl);
		}
				
		public void LoadStoreMapView() {
			
			// The map height is computed for the collapsed panel, even if the panel is later
			// expanded.
			StoreMapViewCtrl = new StoreMapView(Data, Data.currentStoreList, GetFilters(), GetMapViewHeight(80));
			// The list tab is the one visible at start; the map is shown only through the second
			// tab button.
			StoreMapView.IsVisible = false;
			StoreMapView.Children.Add(StoreMapViewCtrl);
		}

		/// <summary>
		/// Runs the controller's back-button handling for this page inside the activity indicator,
		/// then returns true once it completes.
		/// </summary>
		protected async override Task<bool> OnBackActionAsync() {
			await ShowActivityIndicator(async () => 
				await StoreLocatorController.BackBtnClicked(PageID, Data)
			);

			return true;
		}
	}
}

/*
 * Builds a store detail page from the store selected in a locator model. The constructor reads the
 * selected store and inflates the XAML. It then appends an address block with a small
 * non-interactive map, a phone block, and one section per custom detail entry. Button handlers
 * save the store as a favorite through the locator controller, return home, dial a number, or open
 * the platform's map app at the address. The back action clears the model's details flag and
 * passes this page's identifier to the controller, so the model's selected store must be set
 * before construction.
 */
using System;
using TorvaNia.Base;
using TorvaNia.Base.Controllers;
using static TorvaNia.Base.Services.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using TorvaNia.Base.Models;
using System.Net;
using System.Threading.Tasks;
using TorvaNia.RxWebApi;
using TorvaNia.Base.UIControls;

namespace TorvaNia.Base.Views
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class StoreDetails  : BasePage
   {
      /// <summary>
      /// Shared locator model; the favorite and back handlers set flags on it before handing it to
      /// the controller.
      /// </summary>
      private StoreLocatorModel Data;
      /// <summary>
      /// Read once from the model at construction, so a later change to the model's selection does
      /// not reach this page.
      /// </summary>
      private CompanyStore Store;
      /// <summary>
      /// Page identifier handed to the controller's back handling.
      /// </summary>
      StoreLocatorPages PageID = StoreLocatorPages.StoreDetails;
      public StoreDetails(StoreLocatorModel data)
      {
         Data = data;
         Store = Data.currentSelectedStore;

         // Must run before the builder calls below, because they append into containers declared
         // in XAML; before this call those fields are null.
         InitializeComponent();

         TitleBar.TitleBarText = "Store Details";
         GetAddressDetails();
         GetPhoneDetails();

         // A null list adds no custom sections; otherwise each entry becomes a separator, title
         // and description, in list order.
         if (Store.Details != null)
         {
            foreach(CompanyStoreDetail detail in Store.Details)
            {
               innerMostView.Children.Add(detailView(detail));
            }
         }

         // With neither number present, the call button turns gray and loses its handler, so taps
         // do nothing; if XAML never attached the handler, the removal is a harmless no-op.
         if(string.IsNullOrEmpty(Store.vcPharmacyPhone) && string.IsNullOrEmpty(Store.vcStorePhone))
         {
            callButton.Style = (Style)Xamarin.Forms.Application.Current.Resources["GrayButton"];
            callButton.Clicked -= Call_Clicked;
         }
      }

      /// <summary>
      /// Sets up custom store details
      /// </summary>
      /// <returns>The view.</returns>
      /// <param name="detail">Detail.</param>
      public StackLayout detailView(CompanyStoreDetail detail)
      {
         // Each section opens with a separator, which divides it from whatever was added before
         // it.
         var view = new StackLayout();
         view.Children.Add(separatorView());

         var header = new Label { Text = detail.nvcTitle };
         header.Style = (Style)Xamarin.Forms.Application.Current.Resources["HeaderStyle"];
         // The 10-unit top margin here and the 10-unit bottom margin on the description space
         // consecutive sections apart.
         header.Margin = new Thickness(0, 10, 0, 0);

         view.Children.Add(header);

         view.Children.Add(new Label { Text = detail.nvcDescription, Margin = new Thickness(0, 0, 0, 10), Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"] });


         return view;
      }

      public StackLayout separatorView()
      {
         // A new 1-unit-high layout filled with the FormSeparator color serves as a horizontal
         // rule; a fresh instance is made on every call because a view can have only one parent.
         var separatorView = new StackLayout();
         separatorView.HeightRequest = 1;
         separatorView.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["FormSeparator"];
         return separatorView;
      }

      public void GetAddressDetails()
      {
         // Two equal star columns put the address text on the left and the map on the right, in a
         // single star row.
         var addressDetailsGrid = new Grid();
         addressDetailsGrid.ColumnDefinitions.Add(new ColumnDefinition());
         addressDetailsGrid.ColumnDefinitions.Add(new ColumnDefinition());
         addressDetailsGrid.RowDefinitions.Add(
                              new RowDefinition
                              {
                                 Height = new GridLength(1, GridUnitType.Star)
                              });

         var addressStack = new StackLayout();

         var header = new Label();
         header.Text = "Address";
         header.Style = (Style)Xamarin.Forms.Application.Current.Resources["HeaderStyle"];
         // Name, help text and tree membership are set so screen readers announce the header; the
         // labels below repeat the same pattern.
         header.SetValue(AutomationProperties.NameProperty, "Address");
                     header.SetValue(AutomationProperties.HelpTextProperty, "Address");
                    header.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
         addressStack.Children.Add(header);

         var addressLine1 = new Label { Text = Store.nvcAddress1};
         
         addressLine1.Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"];
         addressLine1.SetValue(AutomationProperties.NameProperty, addressLine1.Text);
         addressLine1.SetValue(AutomationProperties.HelpTextProperty, addressLine1.Text);
         addressLine1.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

         addressStack.Children.Add(addressLine1);

        

         //Addresss - Double columns Row 1
         var cityStateZip = new Label { Text = string.Format("{0}, {1} {2}", Store.nvcCity, Store.nvcState, Store.vcZip)};
         // With sample values the label reads "Springfield, IL 62701"; a null city yields ", IL
         // 62701".
         cityStateZip.Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"];
         cityStateZip.SetValue(AutomationProperties.NameProperty, cityStateZip.Text);
         cityStateZip.SetValue(AutomationProperties.HelpTextProperty, cityStateZip.Text);
        cityStateZip.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
         addressStack.Children.Add(cityStateZip);

         //Add AddressStack into Grid
         addressDetailsGrid.Children.Add(addressStack, 0, 0);

         //Map
         Position position = new Position((double)Store.fLatitude, (double)Store.fLongitude);

         // The map is centered on the store's coordinates with a one-mile radius, and its 60 by 60
         // size request keeps it thumbnail sized.
         var myMap = new CustomMap(true);
         myMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(1)));
         myMap.HeightRequest = 60;
         myMap.WidthRequest = 60;

         ////Custom Pin
         Pin pin = new Pin { Position = position, Label = "Test", Type = PinType.Place};

         // Disabled so the map takes no gestures and acts as a static preview with a single pin.
         myMap.IsEnabled = false;
         myMap.Pins.Add(pin);
         myMap.SetValue(AutomationProperties.NameProperty, "store map view");
         myMap.SetValue(AutomationProperties.HelpTextProperty, "store map view");
         myMap.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
         addressDetailsGrid.Children.Add(myMap, 1, 0);

         // The separator goes in before the grid, matching the rule-then-content layout of the
         // other sections.
         addressDetailsView.Children.Add(separatorView());

         //Add Adress Grid into StackLayout
         addressDetailsView.Children.Add(addressDetailsGrid);
      }

      public void GetPhoneDetails()
      {
         // Holds the header plus up to two number lines; when both numbers are empty, only the
         // header shows.
         var phoneStack = new StackLayout();

         var phoneHeader = new Label();
         phoneHeader.Text = "Phone Numbers";
         phoneHeader.Style = (Style)Xamarin.Forms.Application.Current.Resources["HeaderStyle"];
         phoneHeader.SetValue(AutomationProperties.NameProperty, phoneHeader.Text);
         phoneHeader.SetValue(AutomationProperties.HelpTextProperty, phoneHeader.Text);
         phoneHeader.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
         phoneStack.Children.Add(phoneHeader);

		 //Store Number
		 if (!string.IsNullOrEmpty(Store.vcStorePhone))
		 {
			 long number;
			 // Parsing accepts digits only, so "5551234567" becomes "(555) 123-4567", while
			 // "555-123-4567" fails and shows "Unavailable". Extra digits go into the first group,
			 // so 15551234567 renders as "(1555) 123-4567", and a leading zero is lost.
			 if (Int64.TryParse(Store.vcStorePhone, out number))
			 {
				var numberFormatted = String.Format("{0:(###) ###-####}", number);

				 var storeNumber = new Label { Text = String.Format("Store - {0}", numberFormatted) };
				 storeNumber.Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"];
				 storeNumber.SetValue(AutomationProperties.NameProperty, storeNumber.Text);
				 storeNumber.SetValue(AutomationProperties.HelpTextProperty, storeNumber.Text);
				 storeNumber.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				 phoneStack.Children.Add(storeNumber);
			 }
			 else
			 {
				 var storeNumber = new Label { Text = String.Format("Store - {0}", "Unavailable") };
				 storeNumber.Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"];
				 storeNumber.SetValue(AutomationProperties.NameProperty, storeNumber.Text);
				 storeNumber.SetValue(AutomationProperties.HelpTextProperty, storeNumber.Text);
				 storeNumber.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				 phoneStack.Children.Add(storeNumber);
			 }

		 }

		 //Pharmacy #
		 if (!string.IsNullOrEmpty(Store.vcPharmacyPhone)) {
			 // Same parse-and-format rule as the store number, with a "Pharmacy" prefix.
			 long number;
			 if (Int64.TryParse(Store.vcPharmacyPhone, out number))
			 {
				 
				 var numberFormatted = String.Format("{0:(###) ###-####}", number);
				 var pharmacyNumber = new Label { Text = String.Format("Pharmacy - {0}", numberFormatted) };
				 pharmacyNumber.Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"];
				 pharmacyNumber.SetValue(AutomationProperties.NameProperty, pharmacyNumber.Text);
				 pharmacyNumber.SetValue(AutomationProperties.HelpTextProperty, pharmacyNumber.Text);
				 pharmacyNumber.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				 phoneStack.Children.Add(pharmacyNumber);
			 }
			 else
			 {
				 var pharmacyNumber = new Label { Text = String.Format("Pharmacy - {0}", "Unavailable") };
				 pharmacyNumber.Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"];
				 pharmacyNumber.SetValue(AutomationProperties.NameProperty, pharmacyNumber.Text);
				 pharmacyNumber.SetValue(AutomationProperties.HelpTextProperty, pharmacyNumber.Text);
				 pharmacyNumber.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				phoneStack.Children.Add(pharmacyNumber);
			 }


		 }
     
         // The separator is added first so the phone block lines up with the address block above
         // it.
         phoneDetailsView.Children.Add(separatorView());

         phoneDetailsView.Children.Add(phoneStack);
      }

      /// <summary>
      /// Handles the activated event.
      /// </summary>
      /// <param name="sender">Sender.</param>
      /// <param name="e">EventArgs.</param>
      async void Favorite_Clicked(System.Object sender, System.EventArgs e)
		{
            // Runs the save inside ShowActivityIndicator and logs an analytics event first.
            await ShowActivityIndicator(async () =>
            {
                Analytics.LogInfo("Modal_location_Saved", "User saved location");
                // Set before the save call, so the controller receives the model with this flag
                // already true.
                Data.bGotAddress = true;
                await StoreLocatorController.SaveAsFavorite(Data, this);
            });

		}

      /// <summary>
      /// Handles the user cancelled event
      /// </summary>
      /// <param name="sender">Sender.</param>
      /// <param name="e">EventArgs.</param>
      void Cancel_Clicked(System.Object sender, System.EventArgs e)
		{
			// Leaves the store flow and returns to the home page without saving.
			NavController.GoHome();
		}

		/// <summary>
		/// Handles the pressing of the call button
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Args.</param>
        void Call_Clicked(System.Object sender, System.EventArgs e)
		{	
            // The pharmacy number wins when both are present. The raw string is appended without
            // formatting, for example "tel:5551234567", so a value that failed parsing for its
            // label is still dialed.
            string uri = "tel:";
            if(!string.IsNullOrEmpty(Store.vcPharmacyPhone))
            {
               uri += Store.vcPharmacyPhone;
               Device.OpenUri(new Uri(uri));
            }
            else if (!string.IsNullOrEmpty(Store.vcStorePhone))
            {
               uri += Store.vcStorePhone;
               Device.OpenUri(new Uri(uri));
            }
		}

		/// <summary>
		/// Handles when the user clicks the directions button.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Args.</param>
		void Directions_Clicked(System.Object sender, System.EventArgs e)
		{

            // With sample values the address reads "1 Main St, Springfield, IL 62701"; UrlEncode
            // turns spaces into "+" and commas into "%2C" before the address is placed in the
            // query.
            var address = string.Format("{0}, {1}, {2} {3}",  Store.nvcAddress1, Store.nvcCity, Store.nvcState, Store.vcZip);

			// Only iOS and Android open a map; on any other platform the tap does nothing.
			switch (Device.RuntimePlatform)
			{
				case (Device.iOS):
					Device.OpenUri(new Uri(String.Format("http://maps.apple.com/?q={0}", WebUtility.UrlEncode(address))));
					break;
				case (Device.Android):
					// The geo URI with 0,0 plus a q query asks the map app to search the address
					// text rather than use coordinates.
					Device.OpenUri(new Uri(String.Format("geo:0,0?q={0}", WebUtility.UrlEncode(address))));
					break;
				default:
					break;
			}
		}

      protected override async Task<bool> OnBackActionAsync()
		{
         // Cleared before the controller call, so the controller receives the model with the
         // details selection already off.
         Data.bSelectedForDetails = false;
			await ShowActivityIndicator(async () =>
			{
				await StoreLocatorController.BackBtnClicked(PageID, Data);
			});

			// Returns true only after the controller's back handling has finished.
			return true;
		}
	}
}

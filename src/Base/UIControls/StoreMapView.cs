using System;
using System.Linq;
using TorvaNia.Base.Models;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A full map with one pin per shown store that has a position, the region fitted to the
    /// pins. Shows the same stores as StoreListView, and a pin tap opens the store's details.
    /// </summary>
    public class StoreMapView : ContentView
    {
        private readonly StoreLocatorModel data;
        private readonly CompanyStore[] stores;
        private readonly CustomMap map;

        public StoreMapView(StoreLocatorModel data, CompanyStore[] stores, string[] filters, double height)
        {
            this.data = data;
            this.stores = stores;

            map = new CustomMap(isMinimap: false) { HeightRequest = height };
            Content = map;

            UpdateStoreFilters(filters);
        }

        public void UpdateStoreFilters(string[] filters)
        {
            map.Pins.Clear();

            foreach (var store in stores.Where(s => s.fLatitude.HasValue && s.fLongitude.HasValue && StoreListView.HasFilters(s, filters)))
            {
                var pin = new Pin
                {
                    Position = new Position(store.fLatitude.Value, store.fLongitude.Value),
                    Label = store.nvcStoreName,
                    Address = string.Format("{0}, {1}, {2} {3}", store.nvcAddress1, store.nvcCity, store.nvcState, store.vcZip),
                    Type = PinType.Place
                };
                pin.MarkerClicked += (s, e) => StoreListView.ShowStore(data, store);
                map.Pins.Add(pin);
            }

            // With no pin shown the map keeps its region.
            if (map.Pins.Count == 0)
                return;

            // Centred between the outermost pins, with a radius reaching the farthest one and at
            // least a mile, as the store details map shows.
            var center = new Position(
                (map.Pins.Min(p => p.Position.Latitude) + map.Pins.Max(p => p.Position.Latitude)) / 2,
                (map.Pins.Min(p => p.Position.Longitude) + map.Pins.Max(p => p.Position.Longitude)) / 2);
            double miles = map.Pins.Max(p => Distance.BetweenPositions(center, p.Position).Miles);
            map.MoveToRegion(MapSpan.FromCenterAndRadius(center, Distance.FromMiles(Math.Max(1, miles * 1.1))));
        }
    }
}

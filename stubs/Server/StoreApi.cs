// Stand-in for the pharmacy web API: the Store and Company routes (stores by ZIP, position or id,
// pickup times, the brand, the feature mask and the banner images).
using System.Globalization;

namespace TorvaNia.Server
{
    /// <summary>
    /// Store/* and Company/*. Store searches list the stores within SearchMiles of the position,
    /// nearest first, with fDistance in miles.
    /// </summary>
    public static class StoreApi
    {
        public const double SearchMiles = 50;

        public static void Map(WebApplication app, PharmacyState s)
        {
            // A ZIP missing from the seed's ZIP table finds no stores.
            app.Post(s, "Store/GetStoresByZip", c =>
                Reply.Ok(s.Zips.TryGetValue(c.S("vcZIPCode")?.Trim() ?? "", out var at) ? Near(s, at[0], at[1]) : new object[0]));

            app.Post(s, "Store/GetStores", c => Reply.Ok(Near(s, c.D("fLatitude"), c.D("fLongitude"))));

            app.Post(s, "Store/GetStoreByID", c =>
                s.Store(c.I("iStoreID")) is StoreRecord store ? Reply.Ok(Dto(store, null)) : Reply.Fail("Store not found."));

            // The times follow PharmacyState.PickupTimes; PreferredTime is the first of them.
            app.Post(s, "Store/GetStorePickupTimes", c =>
            {
                var store = s.Store(c.I("iStoreID"));
                if (store == null || !store.HasPharmacy)
                    return Reply.Fail("The store does not exist or has no pharmacy.");
                var times = s.PickupTimes(store);
                return Reply.Ok(new { PreferredTime = times.FirstOrDefault(), PickupTimes = times });
            });

            // The app posts its brand code (vcBrandCode); a code other than the seeded brand's is refused.
            app.Post(s, "Company/GetBrand", c =>
                c.S("vcBrandCode") == (string)s.Brand?["vcBrandCode"] ? Reply.Ok(s.Brand) : Reply.Fail("Unknown brand code."));

            app.Post(s, "Company/GetFeatures", c => Reply.Ok(s.Features.ToString(CultureInfo.InvariantCulture)));

            // Answers the bytes of images/<imageID>.<ext> beside the seed; a JSON reply is the
            // app's sign of a failed download.
            app.Post(s, "Company/GetImage", c =>
            {
                var id = c.I("imageID").ToString(CultureInfo.InvariantCulture);
                var file = Directory.Exists(s.ImagesFolder)
                    ? Directory.GetFiles(s.ImagesFolder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == id)
                    : null;
                if (file == null)
                    return Reply.Fail($"Image {id} not found.");
                var type = Path.GetExtension(file).ToLowerInvariant() switch { ".png" => "image/png", ".gif" => "image/gif", _ => "image/jpeg" };
                return Results.File(File.ReadAllBytes(file), type);
            });
        }

        static IEnumerable<object> Near(PharmacyState s, double lat, double lng) =>
            s.Stores.Select(st => (st, miles: PharmacyState.Miles(lat, lng, st.fLatitude, st.fLongitude)))
                .Where(x => x.miles <= SearchMiles)
                .OrderBy(x => x.miles)
                .Select(x => Dto(x.st, Math.Round(x.miles, 1)))
                .ToList();

        static readonly string[] Week = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        /// <summary>A CompanyStore; the opening hours go out as one Details entry per weekday.</summary>
        static object Dto(StoreRecord st, double? miles) => new
        {
            st.iStoreID,
            st.vcCompanyStoreID,
            st.nvcStoreName,
            st.nvcAddress1,
            st.nvcAddress2,
            st.nvcCity,
            st.nvcState,
            st.vcZip,
            st.fLatitude,
            st.fLongitude,
            fDistance = miles,
            st.vcStorePhone,
            st.vcPharmacyPhone,
            bAllowScan = st.HasPharmacy,
            st.vcMetaData,
            Details = Week.Select((day, i) => new
            {
                st.iStoreID,
                iDetailsID = i + 1,
                iSortOrder = i + 1,
                vcLocale = "en-US",
                nvcTitle = day,
                nvcDescription = st.Hours.TryGetValue(day, out var hours) ? Hours(hours) : "Closed"
            })
        };

        /// <summary>"08:00-20:00" as "8:00 AM - 8:00 PM".</summary>
        static string Hours(string hours) => string.Join(" - ", hours.Split('-').Select(t =>
            DateTime.ParseExact(t.Trim(), "HH:mm", CultureInfo.InvariantCulture).ToString("h:mm tt", CultureInfo.InvariantCulture)));
    }
}

// Stand-in for the pharmacy web API: its data, held in memory and seeded from seed.json, and the
// rules the handlers share (sessions, refill checks, distances, pickup times).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TorvaNia.Server
{
    /// <summary>
    /// A company store; the public fields with CompanyStore names are sent as they are.
    /// Hours maps a day name ("Monday") to "HH:mm-HH:mm"; a missing day is closed.
    /// </summary>
    public class StoreRecord
    {
        public int iStoreID;
        public string vcCompanyStoreID, nvcStoreName, nvcAddress1, nvcAddress2, nvcCity, nvcState, vcZip;
        public double fLatitude, fLongitude;
        public string vcStorePhone, vcPharmacyPhone, vcMetaData;
        public Dictionary<string, string> Hours = new();

        /// <summary>True when vcMetaData's "filters" list names "pharmacy".</summary>
        public bool HasPharmacy => (vcMetaData ?? "").ToLowerInvariant().Contains("pharmacy");
    }

    /// <summary>
    /// A pharmacy patient record. Accounts link to it by Token; the account owner's Token is the
    /// account's user token.
    /// </summary>
    public class PatientRecord
    {
        public Guid Token;
        public string FirstName, LastName, Phone, Zip, Pin;
        public DateTime Dob;
        public List<RxRecord> Rx = new();
    }

    /// <summary>
    /// A prescription. Status is "filled" (picked up), "ready" (waiting for pickup) or
    /// "inProgress". The seed gives dates as days before or after the start; Load fills LastFilled
    /// and Expires from them.
    /// </summary>
    public class RxRecord
    {
        public string Number, Drug, Sig, Pay, Status = "filled";
        public int Store, Days, RefillsAuthorized, RefillsRemaining, FilledDaysAgo, ExpiresInDays;
        public decimal Qty;
        public bool Autofill;
        public PrescriberRecord Prescriber = new();
        public List<FillRecord> History = new();
        public DateTime LastFilled, Expires;
        public DateTime? Promise;
    }

    /// <summary>The prescriber of an Rx, as the profile shows it.</summary>
    public class PrescriberRecord
    {
        public string First, Last, Phone, Address, City, State, Zip;
    }

    /// <summary>One fill in a prescription's history; Status "Sold" means it was picked up.</summary>
    public class FillRecord
    {
        public int DaysAgo;
        public DateTime Date;
        public decimal Qty;
        public string Status;
    }

    /// <summary>
    /// A login. Metadata is sent to the app as JSON text in UserAccount.Metadata.
    /// </summary>
    public class AccountRecord
    {
        public string UserName, Password, Email, Phone, Zip, SmsNumber;
        public Guid UserToken;
        public JsonObject Metadata = new();
        public List<PatientLink> Patients = new();
        public DateTime LastLogin;
    }

    /// <summary>A patient on an account; Activated once the patient's PIN was given.</summary>
    public class PatientLink
    {
        public Guid Token;
        public bool Activated;
    }

    /// <summary>A session issued by SubmitLogin; it lapses SessionMinutes after its last use.</summary>
    public class SessionRecord
    {
        public Guid UserToken;
        public DateTime LastSeen;
    }

    /// <summary>A refill contact, named by the X-ContactId header.</summary>
    public class ContactRecord
    {
        public string FirstName, LastName, Phone, Email;
        public Guid PatientToken;
    }

    /// <summary>One Rx of a refill batch with the outcome of its check.</summary>
    public class BatchItem
    {
        public string Number, Message, Detail, CompanyStoreID;
        public int AutoRefill, EntryMethod;
        public bool Ok;
    }

    /// <summary>A validated refill request; Submitted once SubmitRefill (or an internal transfer) ran.</summary>
    public class BatchRecord
    {
        public int Id, StoreId;
        public Guid ContactId, PatientToken;
        public bool Submitted, InternalTransfer;
        public List<BatchItem> Items = new();
        public List<string> PushTokens = new();
    }

    /// <summary>A transfer request from another pharmacy, with the label photo's bytes.</summary>
    public class TransferRecord
    {
        public int Id, DstStoreId;
        public Guid ContactId;
        public string FirstName, LastName, PatientPhone, OldPharmacyPhone, RxNumber, ImageMimeType;
        public DateTime Dob, Received;
        public bool TransferAll;
        public byte[] Image;
    }

    /// <summary>The outcome of checking one prescription for a refill at a pickup store.</summary>
    public record RxCheck(bool Ok, string Message, string Detail, bool Transfer = false);

    /// <summary>
    /// Everything the stand-in knows. Handlers run one at a time (PharmacyServer locks this
    /// object), so plain collections are enough.
    /// </summary>
    public class PharmacyState
    {
        public JsonObject Brand;
        public int Features;
        public int SessionMinutes = 20;
        public Dictionary<string, double[]> Zips = new();
        public List<StoreRecord> Stores = new();
        public List<PatientRecord> Patients = new();
        public List<AccountRecord> Accounts = new();

        public string ImagesFolder;
        public Dictionary<Guid, SessionRecord> Sessions = new();
        public Dictionary<Guid, ContactRecord> Contacts = new();
        public Dictionary<int, BatchRecord> Batches = new();
        public List<TransferRecord> Transfers = new();
        public List<int> MedSyncLeads = new();
        /// <summary>Every text message and mail the pharmacy "sent", newest last.</summary>
        public List<string> Outbox = new();
        /// <summary>The clock the rules read; tests may replace it.</summary>
        public Func<DateTime> Clock = () => DateTime.Now;

        public DateTime Now => DateTime.SpecifyKind(Clock(), DateTimeKind.Unspecified);

        static readonly JsonSerializerOptions SeedOptions = new()
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        /// <summary>
        /// Reads the seed. Brand MetaData values written as JSON arrays or objects become the JSON
        /// text the app expects in vcStringValue; relative days become dates from today.
        /// </summary>
        public static PharmacyState Load(string seedPath)
        {
            var state = JsonSerializer.Deserialize<PharmacyState>(File.ReadAllText(seedPath), SeedOptions);
            state.ImagesFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedPath)), "images");
            foreach (var entry in state.Brand?["MetaData"]?.AsArray() ?? new JsonArray())
            {
                var value = entry["vcStringValue"];
                if (value is JsonArray || value is JsonObject)
                    entry["vcStringValue"] = value.ToJsonString();
            }
            var today = state.Now.Date;
            foreach (var rx in state.Patients.SelectMany(p => p.Rx))
            {
                rx.LastFilled = today.AddDays(-rx.FilledDaysAgo);
                rx.Expires = today.AddDays(rx.ExpiresInDays);
                foreach (var fill in rx.History)
                    fill.Date = today.AddDays(-fill.DaysAgo);
            }
            return state;
        }

        public StoreRecord Store(int id) => Stores.FirstOrDefault(s => s.iStoreID == id);
        public PatientRecord Patient(Guid token) => Patients.FirstOrDefault(p => p.Token == token);
        public AccountRecord AccountByToken(Guid token) => Accounts.FirstOrDefault(a => a.UserToken == token);
        public AccountRecord AccountByName(string name) =>
            Accounts.FirstOrDefault(a => string.Equals(a.UserName, name?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>The prescription with this number and its patient; Rx numbers are unique in the company.</summary>
        public (PatientRecord, RxRecord) FindRx(string number)
        {
            foreach (var p in Patients)
                foreach (var rx in p.Rx)
                    if (rx.Number == number?.Trim())
                        return (p, rx);
            return (null, null);
        }

        /// <summary>A brand MetaData entry by key, or null.</summary>
        public JsonNode BrandSetting(string key) =>
            Brand?["MetaData"]?.AsArray().LastOrDefault(m => string.Equals((string)m["vcKeyName"], key, StringComparison.OrdinalIgnoreCase));

        public bool BrandFlag(string key) => (int?)BrandSetting(key)?["bIntValue"] == 1;

        #region Sessions

        public Guid OpenSession(Guid userToken)
        {
            var id = Guid.NewGuid();
            Sessions[id] = new SessionRecord { UserToken = userToken, LastSeen = Now };
            return id;
        }

        /// <summary>
        /// True when the session is live (used within SessionMinutes) and, if userToken is given,
        /// belongs to that user; a live session is kept alive.
        /// </summary>
        public bool SessionOk(Guid sessionId, Guid? userToken = null)
        {
            if (!Sessions.TryGetValue(sessionId, out var session) || (userToken != null && session.UserToken != userToken))
                return false;
            if (Now - session.LastSeen > TimeSpan.FromMinutes(SessionMinutes))
            {
                Sessions.Remove(sessionId);
                return false;
            }
            session.LastSeen = Now;
            return true;
        }

        /// <summary>True when the user has a live session: the rule for calls that carry only a user token.</summary>
        public bool UserOnline(Guid userToken) =>
            Sessions.Where(s => s.Value.UserToken == userToken).ToList().Any(s => SessionOk(s.Key));

        #endregion

        #region Prescriptions

        /// <summary>A refill is due once three quarters of the last fill's days supply have passed.</summary>
        public static DateTime NextFill(RxRecord rx) => rx.LastFilled.Date.AddDays(Math.Floor(rx.Days * 0.75));

        /// <summary>
        /// Whether rx can be refilled now for pickup at the given store (null: at its own store).
        /// At another store of the company it can only when the brand allows internal transfers.
        /// </summary>
        public RxCheck Check(RxRecord rx, StoreRecord pickup = null)
        {
            var today = Now.Date;
            var own = Store(rx.Store);
            if (rx.Expires < today)
                return new RxCheck(false, "Prescription expired", $"Rx {rx.Number} expired on {Day(rx.Expires)}. Ask your prescriber for a new prescription.");
            if (rx.RefillsRemaining <= 0)
                return new RxCheck(false, "No refills left", $"Rx {rx.Number} has no refills left. Ask your prescriber to authorize more.");
            if (rx.Status == "inProgress")
                return new RxCheck(false, "Already being filled", $"Rx {rx.Number} is being filled already.");
            if (rx.Status == "ready")
                return new RxCheck(false, "Ready for pickup", $"Rx {rx.Number} is ready for pickup at {own?.nvcStoreName}.");
            if (today < NextFill(rx))
                return new RxCheck(false, "Too soon to refill", $"Rx {rx.Number} can be refilled on or after {Day(NextFill(rx))}.");
            if (pickup != null && pickup.iStoreID != rx.Store)
            {
                if (!BrandFlag("allowInternalTransfers"))
                    return new RxCheck(false, "Filled at another store", $"Rx {rx.Number} is at {own?.nvcStoreName} ({own?.vcPharmacyPhone}). Choose that store, or call it to transfer the prescription.");
                return new RxCheck(true, "Refill accepted", $"Rx {rx.Number} moves from {own?.nvcStoreName} to {pickup.nvcStoreName}.", true);
            }
            return new RxCheck(true, "Refill accepted", $"Rx {rx.Number} can be refilled.");
        }

        /// <summary>Records a refill of rx: one refill fewer, in progress at the pickup store, a history entry.</summary>
        public void ApplyRefill(RxRecord rx, StoreRecord pickup, DateTime promise, bool autofill)
        {
            rx.RefillsRemaining--;
            rx.Status = "inProgress";
            rx.Store = pickup.iStoreID;
            rx.Promise = promise;
            rx.Autofill |= autofill;
            rx.History.Insert(0, new FillRecord { Date = Now, Qty = rx.Qty, Status = "Refill requested" });
        }

        public static string Day(DateTime d) => d.ToString("MMM d, yyyy", CultureInfo.InvariantCulture);

        #endregion

        #region Stores

        /// <summary>Great-circle distance in miles.</summary>
        public static double Miles(double lat1, double lng1, double lat2, double lng2)
        {
            double rad(double deg) => deg * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2)
                + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lng2 - lng1) / 2), 2);
            return 3958.8 * 2 * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>
        /// Pickup times: on the hour while the store is open (from opening until an hour before
        /// closing), no sooner than one hour from now, today and the next two days.
        /// </summary>
        public List<DateTime> PickupTimes(StoreRecord store)
        {
            var times = new List<DateTime>();
            var earliest = Now.AddHours(1);
            for (var day = Now.Date; day <= Now.Date.AddDays(2); day = day.AddDays(1))
            {
                if (!store.Hours.TryGetValue(day.DayOfWeek.ToString(), out var hours))
                    continue;
                var parts = hours.Split('-');
                var open = day + TimeSpan.Parse(parts[0], CultureInfo.InvariantCulture);
                var close = day + TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture);
                for (var t = open.Date.AddHours(Math.Ceiling(open.TimeOfDay.TotalHours)); t <= close.AddHours(-1); t = t.AddHours(1))
                    if (t >= earliest)
                        times.Add(t);
            }
            return times;
        }

        #endregion

        /// <summary>"Sends" a text or mail: kept in Outbox and printed.</summary>
        public void Notify(string kind, string to, string text)
        {
            var line = $"[{kind} to {to}] {text}";
            Outbox.Add(line);
            Console.WriteLine(line);
        }
    }
}

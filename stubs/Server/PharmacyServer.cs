// Stand-in for the pharmacy web API: builds and starts the web app, maps each POST
// /api/<Controller>/<Method> route the app's RxWebApi clients call, and writes the app's ApiResponse
// replies ({success, error, errorCode, errorMessage, message, data}).
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace TorvaNia.Server
{
    /// <summary>
    /// Entry point for the program and for tests: Start builds the app over a seed, starts it
    /// without blocking and returns it (its Services hold the PharmacyState).
    /// </summary>
    public static class PharmacyServer
    {
        public const string DefaultUrls = "http://127.0.0.1:5080";

        /// <summary>
        /// seedPath defaults to the TORVANIA_SEED environment variable, else seed.json beside the
        /// program.
        /// </summary>
        public static WebApplication Start(string urls, string seedPath = null)
        {
            seedPath ??= Environment.GetEnvironmentVariable("TORVANIA_SEED");
            if (string.IsNullOrEmpty(seedPath))
                seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
            var state = PharmacyState.Load(seedPath);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(urls);
            builder.Services.AddSingleton(state);
            var app = builder.Build();

            AccountApi.Map(app, state);
            RefillApi.Map(app, state);
            StoreApi.Map(app, state);

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// Maps one route. A body that is not JSON, or an X-SessionId header that names no live
        /// session (-122), is answered before the handler runs; handlers run one at a time.
        /// </summary>
        internal static void Post(this WebApplication app, PharmacyState state, string route, Func<Call, IResult> handler)
        {
            app.MapPost("/api/" + route, async (HttpContext http) =>
            {
                var call = await Call.Read(http, state);
                lock (state)
                {
                    try
                    {
                        if (call.Body == null)
                            return Reply.Fail("The request body is not valid JSON.");
                        if (call.SessionId != null && !state.SessionOk(call.SessionId.Value))
                            return Reply.Expired();
                        return handler(call);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"{route}: {e}");
                        return Reply.Fail("Server error: " + e.Message);
                    }
                }
            });
        }
    }

    /// <summary>One request: its JSON body (names matched in any case) and the app's headers.</summary>
    public class Call
    {
        public JsonObject Body;
        public Guid? SessionId, ContactId;
        public PharmacyState State;

        public static async Task<Call> Read(HttpContext http, PharmacyState state)
        {
            var text = await new StreamReader(http.Request.Body).ReadToEndAsync();
            var call = new Call { State = state, SessionId = Header(http, "X-SessionId"), ContactId = Header(http, "X-ContactId") };
            try
            {
                call.Body = string.IsNullOrWhiteSpace(text)
                    ? new JsonObject()
                    : JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
            }
            catch (JsonException)
            {
            }
            return call;
        }

        /// <summary>Null when the header is absent; Guid.Empty (never issued) when it is not a Guid.</summary>
        static Guid? Header(HttpContext http, string name) =>
            http.Request.Headers.TryGetValue(name, out var value) ? (Guid.TryParse(value, out var id) ? id : Guid.Empty) : null;

        public string S(string key) => Body[key] switch
        {
            null => null,
            JsonValue v when v.TryGetValue(out string s) => s,
            JsonNode n => n.ToJsonString()
        };

        public double D(string key) => double.TryParse(S(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        public int I(string key) => (int)D(key);
        public bool B(string key) => S(key) is "true" or "1";
        public Guid G(string key) => Guid.TryParse(S(key), out var g) ? g : Guid.Empty;
        public DateTime? T(string key) =>
            DateTime.TryParse(S(key), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : null;
    }

    /// <summary>
    /// ApiResponse replies. Nulls are left out, so a failed ApiResponse&lt;int&gt; has no "data"
    /// (Json.NET cannot put null in an int). errorCode is -1 for a refusal, -122 for a session
    /// that expired.
    /// </summary>
    public static class Reply
    {
        public static readonly JsonSerializerOptions Json = new()
        {
            PropertyNamingPolicy = null,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        public static IResult Ok(object data, string message = null, string errorMessage = null) =>
            Results.Json(new { success = true, error = false, errorCode = 0, errorMessage, message, data }, Json);

        public static IResult Fail(string errorMessage, int errorCode = -1) =>
            Results.Json(new { success = false, error = true, errorCode, errorMessage }, Json);

        public static IResult Expired() => Fail("Your session has expired. Please log in again.", -122);

        /// <summary>The last four digits, as the app shows a phone number ("ending in ...").</summary>
        public static string Last4(string phone) => phone?.Length >= 4 ? phone[^4..] : phone;

        public static string Digits(string text) => new string((text ?? "").Where(char.IsDigit).ToArray());
    }
}

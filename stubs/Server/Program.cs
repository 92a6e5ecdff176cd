// Stand-in for the pharmacy web API: the program's start. Serves on TORVANIA_SERVER_URLS (default
// http://127.0.0.1:5080) over the seed that TORVANIA_SEED names (default seed.json) until stopped.
using TorvaNia.Server;

var urls = Environment.GetEnvironmentVariable("TORVANIA_SERVER_URLS");
var app = PharmacyServer.Start(string.IsNullOrEmpty(urls) ? PharmacyServer.DefaultUrls : urls);
Console.WriteLine("Pharmacy API stand-in listening on " + string.Join(", ", app.Urls) + " (Ctrl+C stops it)");
app.WaitForShutdown();

/*
 * Tests the transport layer that every job's calls go through. The first two tests set WebApi's
 * static URLs and production level and check the domain it picks and its constructor's refusal,
 * restoring the statics afterwards. The others make Company.GetFeatures calls to a short-lived
 * local web server, or to a port where nothing listens, and check the error fields of the reply.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TorvaNia.RxWebApi;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// The transport every job goes through: WebApi's choice of URL and BaseApi's replies when a
    /// call fails. The Forms services it logs through belong to the phone, hence the collection.
    /// </summary>
    [Collection("Phone")]
    public class ApiTests
    {
        [Theory]
        [InlineData(ApiProductionLevel.Production, "prod.example")]
        [InlineData(ApiProductionLevel.Staging, "staging.example")]
        [InlineData(ApiProductionLevel.Debug, "debug.example")]
        public void WebApiTakesTheUrlOfItsProductionLevel(ApiProductionLevel level, string domain)
        {
            WithUrls("https://api.prod.example/api/", "https://api.staging.example/api/", "https://api.debug.example/api/", level,
                () => Assert.Equal(domain, WebApi.GetBaseUrlDomain()));
        }

        [Fact]
        public void WebApiRefusesToStartWithoutAllThreeUrls()
        {
            // An empty staging URL is enough for the constructor to throw. Assert.Throws requires
            // the exact type Exception, not a subclass.
            WithUrls("https://api.prod.example/api/", "", "https://api.debug.example/api/", ApiProductionLevel.Production,
                () => Assert.Throws<Exception>(() => new WebApi()));
        }

        [Fact]
        public async Task AServerErrorKeepsItsStatusAndBodyInTheReply()
        {
            // The route prefix keeps each test's handler separate; here it answers 500 with a
            // plain-text body.
            var reply = await Features("/status/", http => { http.Response.StatusCode = 500; return http.Response.WriteAsync("database down"); });

            Assert.True(reply.error);
            Assert.Equal(500, reply.errorCode);
            Assert.Contains("database down", reply.errorMessage);
        }

        [Theory]
        [InlineData("<html>maintenance</html>")]
        [InlineData("")]
        public async Task AReplyThatIsNotJsonIsAnInvalidServerResponse(string body)
        {
            var reply = await Features("/text/", http => http.Response.WriteAsync(body));

            Assert.True(reply.error);
            Assert.Equal("Internal Error: Invalid Server Response!", reply.errorMessage);
        }

        [Fact]
        public async Task AServerThatDoesNotAnswerIsANetworkError()
        {
            // Port 0 makes the system choose a free port. Stopping the listener right away leaves
            // a port with nothing behind it, so the connection is refused.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/api/";
            port.Stop();

            var reply = await new Company(url, new HttpClient()).GetFeatures();
            // The second call is made with Connectivity set to offline, so it gets the network
            // message and not a connection failure; the flag is set back straight after.
            Xamarin.Essentials.Connectivity.IsOffline = true;
            var offline = await new Company(url, new HttpClient()).GetFeatures();
            Xamarin.Essentials.Connectivity.IsOffline = false;

            Assert.True(reply.error);
            Assert.Equal((int)Xamarin.Essentials.NetworkAccess.Unknown, reply.errorCode);
            Assert.Equal("Network not available, please check your connection.", offline.errorMessage);
        }

        /// <summary>
        /// Company/GetFeatures against a server whose only route answers as the handler says.
        /// </summary>
        static async Task<ApiResponse<string>> Features(string prefix, RequestDelegate handler)
        {
            // Binding to port 0 picks a free port. After StartAsync, the first entry of Urls gives
            // the base address the client is pointed at.
            var server = WebApplication.Create();
            server.Urls.Add("http://127.0.0.1:0");
            server.MapPost(prefix + "Company/GetFeatures", handler);
            await server.StartAsync();
            try
            {
                return await new Company(server.Urls.First() + prefix, new HttpClient()).GetFeatures();
            }
            finally
            {
                // The server is stopped in finally, so a failing call doesn't leave it running.
                await server.StopAsync();
            }
        }

        static void WithUrls(string production, string staging, string debug, ApiProductionLevel level, Action test)
        {
            // Saves all four statics as one tuple so that the finally below restores them
            // together, even when the test throws.
            var saved = (WebApi.ProductionUrl, WebApi.StagingUrl, WebApi.DebugUrl, WebApi.ProductionLevel);
            (WebApi.ProductionUrl, WebApi.StagingUrl, WebApi.DebugUrl, WebApi.ProductionLevel) = (production, staging, debug, level);
            try
            {
                test();
            }
            finally
            {
                (WebApi.ProductionUrl, WebApi.StagingUrl, WebApi.DebugUrl, WebApi.ProductionLevel) = saved;
            }
        }
    }
}

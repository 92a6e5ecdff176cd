using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using TorvaNia.PhoneHost;
using TorvaNia.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaNia.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port and the app on the phone stand-in, started
    /// once: Forms state is static. Everything that touches the app runs on the phone's own
    /// thread, which owns its main loop.
    /// </summary>
    public sealed class PhoneFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly WebApplication server;
        readonly string data = Directory.CreateTempSubdirectory("torvania-phone").FullName;

        public Phone Phone { get; private set; }
        public PharmacyState Server => server.Services.GetRequiredService<PharmacyState>();

        public PhoneFixture()
        {
            server = PharmacyServer.Start("http://127.0.0.1:0");
            string apiUrl = server.Urls.First() + "/api/";
            new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            Run(() =>
            {
                Phone = new Phone(data, apiUrl);
                Phone.Start();
            });
        }

        /// <summary>
        /// Runs the action on the phone's thread and rethrows what it threw.
        /// </summary>
        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }

        public T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// One phone command; returns what the phone printed and the screen.
        /// </summary>
        public string Do(string command) => Run(() => Phone.Do(command));

        public void Dispose()
        {
            work.CompleteAdding();
            server.StopAsync().Wait();
            Directory.Delete(data, true);
        }
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}

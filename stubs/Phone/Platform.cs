// The phone stand-in: what Forms.Init sets up on an Android phone — the platform services on the
// main loop, the ticker whose animations end at once, the screen size, the system styles and
// Application.Properties kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorvaNia.PhoneHost
{
    /// <summary>
    /// Device.PlatformServices of an Android phone, run on the phone's main loop.
    /// </summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private readonly MainLoop loop;
        private readonly Action<string> print;

        public PlatformServices(MainLoop loop, Action<string> print)
        {
            this.loop = loop;
            this.print = print;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public Ticker CreateTicker() => new InstantTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// Android's text sizes in dp (TextAppearance Small 14, Medium 18, Large 22); the old
        /// sizes are those Forms used before 4.0.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Button).IsAssignableFrom(targetElementType) || typeof(Label).IsAssignableFrom(targetElementType))
                    {
                        return 14;
                    }
                    return typeof(InputView).IsAssignableFrom(targetElementType) || typeof(SearchBar).IsAssignableFrom(targetElementType) || !useOldSizes ? 18 : 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return useOldSizes ? 12 : 14;
                case NamedSize.Medium: return useOldSizes ? 14 : 18;
                case NamedSize.Large: return useOldSizes ? 18 : 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
        }

        /// <summary>
        /// Only image renderers cache in isolated storage, and the phone has none.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The phone stand-in keeps no isolated storage.");

        public void OpenUriAction(Uri uri) => print("[open] " + uri.OriginalString);

        public void QuitApplication() => print("[quit]");

        /// <summary>
        /// There are no native views to measure: a view asks for a 40 dp line across the width
        /// it is offered (the screen's 360 when unbounded).
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, 40));
    }

    /// <summary>
    /// The animation ticker: each frame is sent on the main loop as the end of every running
    /// animation, so animations finish at once.
    /// </summary>
    internal sealed class InstantTicker : Ticker
    {
        private readonly MainLoop loop;
        private bool enabled;

        public InstantTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            enabled = true;
            loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (enabled)
                {
                    SendFinish();
                }
                return enabled;
            });
        }

        protected override void DisableTimer() => enabled = false;
    }

    /// <summary>
    /// A 360x640 dp phone screen at 3x.
    /// </summary>
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// The Device.Styles resources: a Label style per key with Android's text size.
    /// </summary>
    internal sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var sizes = new Dictionary<string, double>
            {
                [Device.Styles.TitleStyleKey] = 24,
                [Device.Styles.SubtitleStyleKey] = 16,
                [Device.Styles.BodyStyleKey] = 16,
                [Device.Styles.CaptionStyleKey] = 12,
                [Device.Styles.ListItemTextStyleKey] = 16,
                [Device.Styles.ListItemDetailTextStyleKey] = 14,
            };
            var resources = new ResourceDictionary();
            foreach (var size in sizes)
            {
                resources[size.Key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size.Value } } };
            }
            return resources;
        }
    }

    /// <summary>
    /// Application.Properties kept in properties.json in the phone's data folder. Whole numbers
    /// come back as int (or long), so the app reads back what it stored.
    /// </summary>
    internal sealed class PropertiesFile : IDeserializer
    {
        private readonly string path;

        public PropertiesFile(string dataFolder)
        {
            path = Path.Combine(dataFolder, "properties.json");
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(path))
            {
                foreach (var item in JObject.Parse(File.ReadAllText(path)))
                {
                    object value = item.Value is JValue plain ? plain.Value : item.Value.ToString();
                    properties[item.Key] = value is long number && number >= int.MinValue && number <= int.MaxValue ? (int)number : value;
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(properties, Formatting.Indented));
            return Task.CompletedTask;
        }
    }
}

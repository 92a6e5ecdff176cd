// The phone stand-in: the phone itself. Start does what an Android head does before and while it
// starts the app; Do runs one screen command, lets the main loop run until the app is idle and
// returns what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TorvaNia.Base.BarcodeScannerRx;
using TorvaNia.Base.Services;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorvaNia.PhoneHost
{
    /// <summary>
    /// A phone running the app headless. Forms state is static: make one Phone per process and
    /// call it from the thread that created it, which owns the main loop.
    /// </summary>
    public sealed class Phone
    {
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan Cap = TimeSpan.FromSeconds(20);

        private readonly string apiUrl;
        private readonly List<string> printed = new List<string>();
        private readonly TextScreen screen = new TextScreen();
        // MessagingCenter holds its subscribers weakly; this field keeps ours alive.
        private readonly object alertSubscriber = new object();
        private MainLoop loop;
        private Page shownPage;
        private AlertArguments alert;
        private ActionSheetArguments actionSheet;
        private string promptText;
        private TaskCompletionSource<string> promptAnswer;

        public Phone(string dataFolder, string apiUrl)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            this.apiUrl = apiUrl;
        }

        /// <summary>
        /// Where the phone keeps the app's files: Application.Properties, settings, secure
        /// storage, downloaded images, push token and the log (phone.log).
        /// </summary>
        public string DataFolder { get; }

        /// <summary>
        /// The screen now: page, numbered elements, shown alert and waiting prompt.
        /// </summary>
        public string Screen => Render();

        /// <summary>
        /// The phone's settings as a person starts it: TORVANIA_PHONE_DATA (default
        /// ~/.torvania-phone) and TORVANIA_API_URL (default http://127.0.0.1:5080/api/).
        /// </summary>
        public static Phone FromEnvironment() => new Phone(
            Environment.GetEnvironmentVariable("TORVANIA_PHONE_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".torvania-phone"),
            Environment.GetEnvironmentVariable("TORVANIA_API_URL") ?? "http://127.0.0.1:5080/api/");

        /// <summary>
        /// Sets up the platform as Forms.Init does, registers the head's services, creates the
        /// app, starts it and shows its page; returns when the app is idle.
        /// </summary>
        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
            // The app saves downloaded images in the Personal folder, which is HOME here.
            Environment.SetEnvironmentVariable("HOME", DataFolder);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            loop = new MainLoop { AfterWork = ShowCurrentPage, OnCrash = e => Print("[crash] " + e) };
            Device.PlatformServices = new PlatformServices(loop, Print);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            // The phone's locale is the app's (en-US), whatever the host's is.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            // A phone has eight cores, so its thread pool starts with eight threads: the app
            // blocks pool threads while a dialog waits for its answer and while the profile timer
            // runs, and on a two-core host the pool would be slow to grow.
            System.Threading.ThreadPool.GetMinThreads(out _, out int io);
            System.Threading.ThreadPool.SetMinThreads(Math.Max(8, Environment.ProcessorCount), io);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(DataFolder));
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, args) => alert = args);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(alertSubscriber, Page.ActionSheetSignalName, (page, args) => actionSheet = args);
            DeviceHooks.Wire(this);

            AppConfigs.ProductionUrl = apiUrl;
            WebApi.ProductionUrl = AppConfigs.ProductionUrl;
            WebApi.StagingUrl = AppConfigs.StagingUrl;
            WebApi.DebugUrl = AppConfigs.DebugUrl;
            WebApi.ProductionLevel = AppConfigs.ProductionLevel;
            // The app's own console lines go to console.log, so the screen shows only the phone.
            var console = File.AppendText(Path.Combine(DataFolder, "console.log"));
            console.AutoFlush = true;
            Console.SetOut(TextWriter.Synchronized(console));
            var analytics = new PhoneAnalytics(DataFolder);
            DependencyService.RegisterSingleton<IWebApi>(new WebApi());
            DependencyService.RegisterSingleton<IAnalytics>(analytics);
            DependencyService.RegisterSingleton<IPushHandler>(new PhonePushHandler(DataFolder, analytics));
            DependencyService.RegisterSingleton<IScannerRx>(new PhoneScannerRx());
            DependencyService.RegisterSingleton<IUtils>(new PhoneUtils(Print));
            DependencyService.RegisterSingleton<IMessageCenter>(new PhoneMessageCenter(Print));

            loop.Post(_ =>
            {
                var app = new App();
                app.SendStart();
            }, null);
            loop.RunUntilIdle(Quiet, Cap);
        }

        /// <summary>
        /// Runs one command (tap N, type N text, pick N choice, back, answer button, file path,
        /// cancel, location lat lng, screen, quit), lets the app run until idle and returns what
        /// it printed followed by the screen.
        /// </summary>
        public string Do(string command)
        {
            string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "screen";
            string rest = command.Trim().Length > verb.Length ? command.Trim().Substring(verb.Length).Trim() : "";
            string error = null;
            loop.Post(_ =>
            {
                try
                {
                    error = Run(verb, words, rest);
                }
                catch (ArgumentException e)
                {
                    error = e.Message;
                }
                catch (Exception e) when (e is System.FormatException || e is IndexOutOfRangeException)
                {
                    error = "commands: tap N, type N text, pick N choice, back, answer <button>, file <path>, cancel, location <lat> <lng>, screen, quit";
                }
            }, null);
            loop.RunUntilIdle(Quiet, Cap);
            if (error != null)
            {
                Print("! " + error);
            }
            lock (printed)
            {
                string output = string.Concat(printed.Select(line => line + Environment.NewLine)) + Render();
                printed.Clear();
                return output;
            }
        }

        private string Run(string verb, string[] words, string rest)
        {
            switch (verb)
            {
                case "tap":
                    return screen.Tap(int.Parse(words[1]));
                case "type":
                    return screen.Type(int.Parse(words[1]), words.Length > 2 ? words[2] : "");
                case "pick":
                    return screen.Pick(int.Parse(words[1]), words[2]);
                case "back":
                    if (alert != null || actionSheet != null)
                    {
                        return Answer(alert?.Cancel ?? actionSheet.Cancel);
                    }
                    if (!Application.Current.MainPage.SendBackButtonPressed())
                    {
                        Print("[back] not handled: the phone would leave the app");
                    }
                    return null;
                case "answer":
                    return Answer(rest);
                case "file":
                    return Reply(rest, "file");
                case "cancel":
                    return Reply(null, "cancel");
                case "location":
                    DeviceHooks.SetLocation(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
                    return null;
                case "quit":
                    // A phone sends the app to sleep when it is left, and Forms saves
                    // Application.Properties then.
                    Application.Current.SendSleep();
                    return null;
                case "screen":
                    return null;
                default:
                    return $"unknown command {verb}";
            }
        }

        /// <summary>
        /// Answers the shown alert or action sheet, a yes/no prompt, or else clicks the button
        /// with that text in an in-page dialog.
        /// </summary>
        private string Answer(string button)
        {
            if (alert != null)
            {
                var args = alert;
                alert = null;
                args.SetResult(string.Equals(button, args.Accept, StringComparison.OrdinalIgnoreCase));
                return null;
            }
            if (actionSheet != null)
            {
                var args = actionSheet;
                actionSheet = null;
                args.SetResult(args.Buttons.Concat(new[] { args.Cancel, args.Destruction }).FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)) ?? args.Cancel);
                return null;
            }
            if (promptAnswer != null)
            {
                return Reply(button, "answer");
            }
            return screen.Answer(CurrentPage(), button) ? null : $"no button {button}";
        }

        private string Reply(string answer, string verb)
        {
            if (promptAnswer == null)
            {
                return $"nothing asks for {verb}";
            }
            var answered = promptAnswer;
            promptAnswer = null;
            promptText = null;
            answered.SetResult(answer);
            return null;
        }

        /// <summary>
        /// Shows a prompt line on the screen and waits for `file path` or `answer x` (the answer)
        /// or `cancel` (null). The device stand-ins ask through this.
        /// </summary>
        internal Task<string> Ask(string prompt)
        {
            var answer = new TaskCompletionSource<string>();
            loop.Post(_ =>
            {
                promptAnswer?.TrySetResult(null);
                promptText = prompt;
                promptAnswer = answer;
            }, null);
            return answer.Task;
        }

        /// <summary>
        /// Prints a line on the screen, above the page, with the next command's output.
        /// </summary>
        internal void Print(string line)
        {
            lock (printed)
            {
                printed.Add(line);
            }
        }

        private static Page CurrentPage()
        {
            Page page = Application.Current?.MainPage;
            if (page?.Navigation.ModalStack.Count > 0)
            {
                page = page.Navigation.ModalStack.Last();
            }
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// What a renderer would do for the page on top: the first time, lays out the main page
        /// on the 360x640 screen; on a change, Disappearing to the old page and Appearing to the
        /// new one, enabled for alerts and laid out.
        /// </summary>
        private void ShowCurrentPage()
        {
            Page page = CurrentPage();
            if (page == null || page == shownPage)
            {
                return;
            }
            var old = shownPage;
            shownPage = page;
            var main = Application.Current.MainPage;
            if (!main.IsPlatformEnabled)
            {
                main.IsPlatformEnabled = true;
                main.Layout(new Rectangle(0, 0, 360, 640));
            }
            // A prompt belongs to the page that asked; leaving the page withdraws it.
            promptAnswer?.TrySetResult(null);
            promptAnswer = null;
            promptText = null;
            old?.SendDisappearing();
            page.IsPlatformEnabled = true;
            page.Layout(new Rectangle(0, 0, 360, 640));
            page.SendAppearing();
        }

        private string Render()
        {
            var page = CurrentPage();
            var text = new StringBuilder(page == null ? "(no page)" + Environment.NewLine : screen.Render(page));
            if (alert != null)
            {
                text.AppendLine($"-- alert: {alert.Title}: {alert.Message} [{alert.Accept}]" + (alert.Cancel == null ? "" : $" [{alert.Cancel}]"));
            }
            if (actionSheet != null)
            {
                text.AppendLine($"-- action sheet: {actionSheet.Title}: " + string.Join(" ", actionSheet.Buttons.Concat(new[] { actionSheet.Destruction, actionSheet.Cancel }).Where(b => b != null).Select(b => $"[{b}]")));
            }
            if (promptText != null)
            {
                text.AppendLine("?? " + promptText);
            }
            return text.ToString();
        }
    }
}

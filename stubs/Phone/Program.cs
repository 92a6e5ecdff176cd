// The phone stand-in: the program's start. It starts the phone from its environment settings and
// runs the screen commands read from standard input, one a line, printing the screen after each.
using System;

namespace TorvaNia.PhoneHost
{
    internal static class Program
    {
        private static void Main()
        {
            // TORVANIA_SYNOLIN=1 runs the build configuration with the SynoLin account pages.
            TorvaNia.Configs.AppConfigs.IsSynoLin = Environment.GetEnvironmentVariable("TORVANIA_SYNOLIN") == "1";
            var phone = Phone.FromEnvironment();
            // The phone sends the app's console lines to its log; the screen keeps standard output.
            var screen = Console.Out;
            screen.WriteLine($"phone: data {phone.DataFolder}; commands: tap N, type N text, pick N choice, back, answer <button>, file <path>, cancel, location <lat> <lng>, screen, quit");
            phone.Start();
            screen.Write(phone.Do("screen"));
            // The end of the input leaves the app as `quit` does.
            string line = "";
            while (!line.Equals("quit", StringComparison.OrdinalIgnoreCase))
            {
                line = Console.ReadLine()?.Trim() ?? "quit";
                if (line.Length > 0)
                {
                    screen.WriteLine("> " + line);
                    screen.Write(phone.Do(line));
                }
            }
        }
    }
}

// Stand-in for Xamarin.Essentials (its netstandard build only throws): Connectivity from the machine's
// network interfaces, SecureStorage values kept in a JSON file.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Packages;

namespace Xamarin.Essentials
{
    /// <summary>
    /// How far the network reaches; the numbers are the app's error codes.
    /// </summary>
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        Internet = 4
    }

    /// <summary>
    /// The network state of the phone.
    /// </summary>
    public static class Connectivity
    {
        /// <summary>
        /// Set by the phone stand-in to put the phone offline.
        /// </summary>
        public static bool IsOffline { get; set; }

        /// <summary>
        /// None when offline; Internet when a network interface other than loopback is up, else
        /// Local (loopback still reaches a server on this machine).
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            IsOffline ? NetworkAccess.None
            : NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.Local;
    }

    /// <summary>
    /// Key/value storage for credentials; here a JSON file, not encrypted.
    /// </summary>
    public static class SecureStorage
    {
        /// <summary>
        /// The JSON file the values are kept in; the phone stand-in points it at its data folder.
        /// </summary>
        public static string FilePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SecureStorage.json");

        /// <summary>
        /// The stored value, or null when there is none.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            JsonFile.Read(FilePath).TryGetValue(key, out var value);
            return Task.FromResult(value);
        }

        public static Task SetAsync(string key, string value)
        {
            JsonFile.Update(FilePath, values => values[key] = value);
            return Task.CompletedTask;
        }

        public static void Remove(string key)
        {
            JsonFile.Update(FilePath, values => values.Remove(key));
        }
    }
}

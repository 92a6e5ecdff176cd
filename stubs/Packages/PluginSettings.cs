// Stand-in for Plugin.Settings (Xam.Plugins.Settings 2.x): values kept in a JSON file so they survive a restart.
using System;
using System.Globalization;
using System.IO;
using Packages;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// The settings of the app.
    /// </summary>
    public static class CrossSettings
    {
        /// <summary>
        /// The JSON file the values are kept in; the phone stand-in points it at its data folder.
        /// </summary>
        public static string FilePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Settings.json");

        public static ISettings Current { get; } = new SettingsImplementation();
    }

    /// <summary>
    /// Each value is stored as its invariant-culture text and converted back to the type asked for.
    /// </summary>
    class SettingsImplementation : ISettings
    {
        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            if (!JsonFile.Read(CrossSettings.FilePath).TryGetValue(key, out var text))
                return defaultValue;
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        public void AddOrUpdateValue<T>(string key, T value)
        {
            JsonFile.Update(CrossSettings.FilePath, values => values[key] = Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Named values kept between launches.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// The stored value, or defaultValue when the key was never stored.
        /// </summary>
        T GetValueOrDefault<T>(string key, T defaultValue);

        void AddOrUpdateValue<T>(string key, T value);
    }
}

// Shared by the Plugin.Settings and Xamarin.Essentials stand-ins: string values kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Packages
{
    /// <summary>
    /// A string dictionary read from and written back to one JSON file on every call, so the
    /// values survive a restart.
    /// </summary>
    internal static class JsonFile
    {
        static readonly object Gate = new object();
        static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(
            typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        /// <summary>
        /// The values in the file; none when the file does not exist yet.
        /// </summary>
        public static Dictionary<string, string> Read(string path)
        {
            lock (Gate)
            {
                if (!File.Exists(path))
                    return new Dictionary<string, string>();
                using (var stream = File.OpenRead(path))
                    return (Dictionary<string, string>)Serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Applies the change to the values in the file and writes them back.
        /// </summary>
        public static void Update(string path, Action<Dictionary<string, string>> change)
        {
            lock (Gate)
            {
                var values = Read(path);
                change(values);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                using (var stream = File.Create(path))
                    Serializer.WriteObject(stream, values);
            }
        }
    }
}

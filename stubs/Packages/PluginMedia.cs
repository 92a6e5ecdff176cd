// Stand-in for Plugin.Media: the photo is an image file that the user names on the phone screen.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// The camera of the phone.
    /// </summary>
    public static class CrossMedia
    {
        /// <summary>
        /// Filled by the phone stand-in: shows the prompt and answers the path of an image file, or
        /// null when the user cancels. While it is not set the phone has no camera.
        /// </summary>
        public static Func<string, Task<string>> AskForPhotoFile { get; set; }

        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    /// <summary>
    /// Takes a photo by asking the phone for an image file.
    /// </summary>
    public class MediaImplementation
    {
        /// <summary>
        /// Nothing to set up: ready at once.
        /// </summary>
        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public bool IsCameraAvailable => CrossMedia.AskForPhotoFile != null;

        public bool IsTakePhotoSupported => CrossMedia.AskForPhotoFile != null;

        /// <summary>
        /// The file the user names, taken as it is (PhotoSize does not scale it); null when cancelled.
        /// </summary>
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var ask = CrossMedia.AskForPhotoFile;
            if (ask == null)
                throw new NotSupportedException("No camera available.");
            string path = await ask($"Photo {options.Directory}/{options.Name}: path of an image file");
            return path == null ? null : new MediaFile(path);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Where the photo would be stored and at what size.
    /// </summary>
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public enum PhotoSize
    {
        Medium
    }

    /// <summary>
    /// A photo taken: the image file the user named.
    /// </summary>
    public class MediaFile
    {
        readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// A new read stream over the file on each call.
        /// </summary>
        public Stream GetStream()
        {
            return File.OpenRead(path);
        }
    }
}

// Stand-in for ZXing.Net.Mobile and ZXing.Net.Mobile.Forms: the scanner decodes image files the user
// names on the phone screen, with the ZXing.Net package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using StbImageSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    /// <summary>
    /// What the scanner looks for.
    /// </summary>
    public class MobileBarcodeScanningOptions
    {
        /// <summary>
        /// The formats decoded; null means all that ZXing.Net reads.
        /// </summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// A camera scanner view. The camera is an image file: while scanning, the view asks the phone
    /// for one, decodes it and, while analysing, reports the barcode found. A file without a
    /// barcode (or that is no image) asks again; no answer stops asking.
    /// </summary>
    public class ZXingScannerView : View
    {
        const string Prompt = "Barcode: path of an image file";

        /// <summary>
        /// Filled by the phone stand-in: shows the prompt and answers the path of an image file, or
        /// null when the user cancels. While it is not set the camera shows nothing.
        /// </summary>
        public static Func<string, Task<string>> AskForImageFile { get; set; }

        public delegate void ScanResultDelegate(Result result);

        /// <summary>
        /// Raised with the barcode decoded from a file, once per start of scanning.
        /// </summary>
        public event ScanResultDelegate OnScanResult;

        bool isScanning;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsAnalyzing { get; set; } = true;

        /// <summary>
        /// Setting it true starts asking for image files.
        /// </summary>
        public bool IsScanning
        {
            get => isScanning;
            set
            {
                bool starts = value && !isScanning;
                isScanning = value;
                if (starts)
                    ScanFiles();
            }
        }

        /// <summary>
        /// There is no torch: the value is only kept.
        /// </summary>
        public bool IsTorchOn { get; set; }

        /// <summary>
        /// A file is always in focus: nothing to do.
        /// </summary>
        public void AutoFocus()
        {
        }

        async void ScanFiles()
        {
            while (IsScanning && AskForImageFile != null)
            {
                string path = await AskForImageFile(Prompt);
                if (path == null || !IsScanning)
                    return;
                Result result = await Task.Run(() => Decode(path));
                if (result != null && IsScanning && IsAnalyzing)
                {
                    OnScanResult?.Invoke(result);
                    return;
                }
            }
        }

        /// <summary>
        /// The barcode in the image file, or null when the file holds none or is no image.
        /// </summary>
        Result Decode(string path)
        {
            ImageResult image;
            try
            {
                using (var stream = File.OpenRead(path))
                    image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is InvalidOperationException)
            {
                return null;
            }
            var reader = new BarcodeReaderGeneric();
            if (Options?.PossibleFormats != null)
                reader.Options.PossibleFormats = Options.PossibleFormats;
            return reader.Decode(new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
    }
}

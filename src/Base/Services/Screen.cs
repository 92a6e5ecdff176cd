/*
 * Caches the main page's height, width and height-to-width ratio, plus the title bar height, in
 * static fields for layout code to read through the getters. Initialize fills them on two
 * background tasks and returns at once, so the getters return 0 until each task finishes.
 */
using Xamarin.Forms;


namespace TorvaNia.Base.Services
{
    public class Screen
    {
        static double height;
        static double width;
        static double screenRatio;
        static double titleBarHeight;

        public static double Height { get { return height; } }
        public static double Width { get { return width; } }
        public static double ScreenRatio { get { return screenRatio; } }

        public static bool IsiOS { get { return Device.RuntimePlatform == Device.iOS; } }
        public static bool IsAndroid { get { return Device.RuntimePlatform == Device.Android; } }

        /// <summary>
        /// On iOS this gives 40 when the screen is more than twice as tall as wide and 20
        /// otherwise; e.g. 812 by 375 has a ratio of about 2.17 and gives 40. Other platforms give
        /// 0.
        /// </summary>
        public static double iOSStatusBarHeight
        { get { return ScreenRatio > 2 ? Device.RuntimePlatform == Device.iOS ? 40 : 0.0 : Device.RuntimePlatform == Device.iOS ? 20 : 0.0; } }
        public static double TitleBarHeight { get { return titleBarHeight; } }
        public static double TopAreaHeight { get { return titleBarHeight + iOSStatusBarHeight; } }

        //
        //  Initialize screen constants.  This should always be run at the start even in cases where the main page is in design as loosing information here is a bad thing.
        //
        public static void Initialize()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                // Polls every 10 ms, with no time limit, until a main page exists and has been
                // laid out with a positive height.
                while (Application.Current.MainPage == null || Application.Current.MainPage.Height <= 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
                height = Application.Current.MainPage.Height;
                width = Application.Current.MainPage.Width;
                screenRatio = height / width;
            });

            System.Threading.Tasks.Task.Run(() =>
            {
                // Reads the HeightRequest setter of the TitleBarStyle resource; if the resource is
                // missing or not a Style, the task faults and the title bar height stays 0.
                var _styleResource = Application.Current.Resources["TitleBarStyle"] as Style;

                foreach (var s in _styleResource.Setters)
                    if (s.Property.PropertyName == "HeightRequest")
                    {
                        titleBarHeight = Base.Services.SafeConvert.ToFloat(s.Value);
                        return;
                    }
            });
        }
    }
}

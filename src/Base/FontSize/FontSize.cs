/*
 * Builds Label font-size styles and stores them in the application's resource dictionary, shifted
 * by one shared offset. The public static base sizes 10 through 30, plus a platform-dependent
 * ImplicitFont16, feed Set. Set replaces each keyed Style with one whose FontSize setter is the
 * base size plus the offset. SetDynamicTypeFonts maps a text-size name to that offset and calls
 * Set, so the two methods share only the static fields. Application.Current must exist before
 * either method runs, because Set writes straight into its Resources.
 */
namespace TorvaNia.Base.FontSize
{
    #region Using Directives

    using global::TorvaNia.Base.FontSize;

    using Xamarin.Forms;

    #endregion

    public static class FontSize
    {
        /// <summary>
        /// On iOS the implicit size is 16 and elsewhere it is 15; Device.RuntimePlatform is read
        /// once, when the class is first initialized.
        /// </summary>
        public static double ImplicitFont16 = Device.RuntimePlatform == "iOS" ? 16 : 15;
        /// <summary>
        /// Base sizes are public mutable fields, not constants, so changing one before the next Set
        /// call changes the style built from it; Set never writes them back.
        /// </summary>
        public static double Size10 = 10;
        public static double Size11 = 11;
        public static double Size12 = 12;
        public static double Size13 = 13;
        public static double Size14 = 14;
        public static double Size15 = 15;
        public static double Size16 = 16;
        public static double Size17 = 17;
        public static double Size18 = 18;
        public static double Size19 = 19;
        public static double Size20 = 20;
        public static double Size21 = 21;
        public static double Size22 = 22;
        public static double Size23 = 23;
        public static double Size24 = 24;
        public static double Size25 = 25;
        public static double Size26 = 26;
        public static double Size27 = 27;
        public static double Size28 = 28;
        public static double Size29 = 29;
        public static double Size30 = 30;

        /// <summary>
        /// Replaces rather than edits each keyed Style, so a second call overrides the previous
        /// offset instead of adding to it: Set(2) followed by Set(-1) leaves Font12 at 11. No
        /// bounds are applied to diff, so Set(-10) gives Font10 a size of 0.
        /// </summary>
        public static void Set(double diff = 0)
        {
			// Keys are ImplicitFont16 and Font10 to Font30; each Style targets Label and sets only
			// FontSizeProperty. Because the dictionary entry is swapped for a new object, only
			// consumers that look the key up dynamically pick up the change.
			Application.Current.Resources["ImplicitFont16"] = new Style(typeof(Xamarin.Forms.Label)) {Setters = { new Setter { Property = Label.FontSizeProperty, Value = ImplicitFont16 + diff } }};
			Application.Current.Resources["Font10"] = new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size10 + diff } } };
			Application.Current.Resources["Font11"] = new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size11 + diff } } };
			Application.Current.Resources["Font12"] = new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size12 + diff } } };
			Application.Current.Resources["Font13"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size13 + diff } } };
			Application.Current.Resources["Font14"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size14 + diff } } };
			Application.Current.Resources["Font15"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size15 + diff } } };
			Application.Current.Resources["Font16"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size16 + diff } } };
			Application.Current.Resources["Font17"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size17 + diff } } };
			Application.Current.Resources["Font18"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size18 + diff } } };
			Application.Current.Resources["Font19"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size19 + diff } } };
			Application.Current.Resources["Font20"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size20 + diff } } };
			Application.Current.Resources["Font21"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size21 + diff } } };
			Application.Current.Resources["Font22"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size22 + diff } } };
			Application.Current.Resources["Font23"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size23 + diff } } };
			Application.Current.Resources["Font24"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size24 + diff } } };
			Application.Current.Resources["Font25"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size25 + diff } } };
			Application.Current.Resources["Font26"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size26 + diff } } };
			Application.Current.Resources["Font27"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size27 + diff } } };
			Application.Current.Resources["Font28"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size28 + diff } } };
			Application.Current.Resources["Font29"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size29 + diff } } };
			Application.Current.Resources["Font30"] =new Style(typeof(Xamarin.Forms.Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Size30 + diff } } };
        }

        /// <summary>
        /// Turns a text-size category name into an offset for Set. Large is the baseline at 0, the
        /// four smaller names step down a whole point each to -4, and the eight larger names step
        /// up half a point each to +4. Matching is exact and case-sensitive, so any other string,
        /// including null, falls to the default.
        /// </summary>
        public static void SetDynamicTypeFonts(string newSize)
        {
            double res = 0.0;

			// The steps above the default size are halved.
			double frac = 0.5;
			// Example: ExtraExtraLarge gives 2 * 0.5 = 1, so Font14 becomes 15 and ImplicitFont16
			// becomes 17 on iOS or 16 elsewhere.
			switch(newSize)
			{
				// Below Large each step is a full point; Unspecified, the smallest offset, shrinks
				// every style by 4, so Font10 becomes 6.
				case "Unspecified":
					res = -4;
					break;
				case "ExtraSmall":
					res =  -3;
					break;
				case "Small":
					res =   -2;
					break;
				case "Medium":
					res =  -1;
					break;
				case "Large":
					res =  0;
					break;
				case "ExtraLarge":
					res =  1 * frac;
					break;
				case "ExtraExtraLarge":
					res =  2 * frac;
					break;
				case "ExtraExtraExtraLarge":
					res =  3 * frac;
					break;
				case "AccessibilityMedium":
					res =  4 * frac;
					break;
				case "AccessibilityLarge":
					res =  5 * frac;
					break;
				case "AccessibilityExtraLarge":
					res =  6 * frac;
					break;
				case "AccessibilityExtraExtraLarge":
					res =  7 * frac;
					break;
				case "AccessibilityExtraExtraExtraLarge":
					res =  8 * frac;
					break;
			// Unknown names reset the styles to the unshifted sizes rather than keeping whatever
			// offset was applied before.
			default:
					res = 0;
					break;
			}

			// Set rebuilds every style even when the offset equals the one already applied.
			FontSize.Set(res);
		}
	}
}

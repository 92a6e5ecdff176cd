/*
 * Names the image files the app displays, as public static string fields that screens read by
 * name. The fields are neither const nor readonly, so any code can reassign one at runtime and
 * every later reader gets the new file name. Several field names differ from their file names, and
 * two fields point at the same file.
 */
namespace TorvaNia.Base.Services
{
    public class Images
    {

        public static string BrandLogoColor = "BrandLogoColor.png";
        public static string BrandLogoWhite = "BrandLogoWhite.png";

        /// <summary>
        /// The banner fields carry a HomeBanner_ prefix that the file names lack.
        /// </summary>
        public static string HomeBanner_PipEmpty = "PipEmpty.png";
        public static string HomeBanner_PipFull = "PipFull.png";
        public static string HomeBanner_DemoImage = "BannerImage.png";

        public static string Menu = "Menu.png";
        /// <summary>
        /// MenuHome and Menu_Home are separate images: MenuHome.png versus Home.png.
        /// </summary>
        public static string MenuHome = "MenuHome.png";
        public static string Menu_Grocery = "Grocery.png";
        public static string Menu_Health = "Health.png";
        public static string Menu_Home = "Home.png";
        public static string Menu_Locator = "Locator.png";
        /// <summary>
        /// Menu_MyStore and the MyStore field further down both name MyStore.png, but they are
        /// separate fields, so assigning one leaves the other unchanged.
        /// </summary>
        public static string Menu_MyStore = "MyStore.png";
        public static string Menu_PatientProfile = "PatientProfile.png";
        public static string Menu_Refill = "Refill.png";
        public static string Menu_Refill_Green = "Refill_Green.png";
        public static string Menu_SeeAllRx = "SeeAllRx.png";
        public static string Menu_Settings = "Settings.png";
        public static string Menu_TransferRx = "TransferRx.png";
        public static string Menu_MessageCenter = "MessageCenter.png";
        public static string Menu_Dollar = "Dollar.png";
        public static string Menu_Password = "Password.png";

        /// <summary>
        /// The three store filter images are told apart only by their trailing number.
        /// </summary>
        public static string StoreFilter1 = "StoreFilter1.png";
        public static string StoreFilter2 = "StoreFilter2.png";
        public static string StoreFilter3 = "StoreFilter3.png";

        public static string ArrowRight = "ArrowRight.png";
        public static string ArrowWhiteRight = "ArrowWhiteRight.png";
        public static string ArrowWhiteLeft = "ArrowWhiteLeft.png";
        public static string ArrowGreenRight = "ArrowGreenRight.png";
        public static string AutoRefillReady = "AutoRefillReady.png";
        public static string AutoRefillNotReady = "AutoRefillNotReady.png";
        public static string AutoRefillActive = "AutoRefillActive.png";
        public static string PointerArrow = "PointerArrow.png";
        public static string Edit = "Edit.png";
        public static string MyStore = "MyStore.png";
        public static string Warning = "Warning.png";

        public static string Camera = "Camera.png";
        public static string CurrentLocation = "CurrentLocation.png";
        public static string ShadowDivider = "ShadowDivider.png";

        public static string CheckboxOn = "CheckboxOn.png";
        public static string CheckboxOff = "CheckboxOff.png";
        /// <summary>
        /// A second checkbox pair with its own files, distinct from CheckboxOn and CheckboxOff
        /// above.
        /// </summary>
        public static string RefillCheckboxOn = "RefillCheckboxOn.png";
        public static string RefillCheckboxOff = "RefillCheckboxOff.png";

        public static string TabListOn = "TabListOn.png";
        public static string TabListOff = "TabListOff.png";
        public static string TabMapOn = "TabMapOn.png";
        public static string TabMapOff = "TabMapOff.png";

        public static string Icon_Contacts = "Icon_Contacts.png";
        public static string Icon_EyeExam = "Icon_EyeExam.png";
        public static string Icon_Tenfor10 = "Icon_Tenfor10.png";
        /// <summary>
        /// The field is named WeeklyFlyer but the file is Icon_WeeklyAds.png; search for the file
        /// name, not the field name, when replacing the asset.
        /// </summary>
        public static string Icon_WeeklyFlyer = "Icon_WeeklyAds.png";

        public static string TabRxListOn = "TabRxListOn.png";
        public static string TabRxListOff = "TabRxListOff.png";
        public static string TabHistoryOn = "TabHistoryOn.png";
        public static string TabHistoryOff = "TabHistoryOff.png";

        public static string TransferSubmitted = "TransferSubmitted.png";

        /// <summary>
        /// The file names drop the TenFor10 prefix: the files are BottleFilled.png and
        /// BottleOutline.png.
        /// </summary>
        public static string TenFor10BottleFilled = "BottleFilled.png";
        public static string TenFor10BottleOutline = "BottleOutline.png";
        /// <summary>
        /// Off maps to TFT0.png and On to TFT1.png, so only the final digit tells the two files
        /// apart.
        /// </summary>
        public static string TenFor10LogoOff = "TFT0.png";
        public static string TenFor10LogoOn = "TFT1.png";

        public static string Login = "Login.png";
        public static string Success = "Success.png";
        public static string AddPatient = "AddPatient.png";

        public static string Attention = "Attention.png";

        public static string Barcode = "Barcode.png";
    }
}

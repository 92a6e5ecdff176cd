/*
 * Plain data for one home-screen banner: image path, link, title and description.
 */
namespace TorvaNia.Base.Models
{
    public class HomeBannerItem
    {
        public string ImageSource { get; set; }
        public string ImageLink { get; set; }
        public string ImageTitle { get; set; }
        public string ImageDesc { get; set; }


        public HomeBannerItem() { }
    }
}

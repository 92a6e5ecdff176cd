/*
 * Builds the list of home-screen banners from the company's pages and exposes it, plus the current
 * banner, for binding. The constructor starts the asynchronous load. Each image is reused from the
 * personal folder if already saved there, otherwise downloaded through the web API. Pages is
 * assigned once all images are resolved, which also resets CurrentPage to the first banner.
 * Setters raise PropertyChanged only on real changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TorvaNia.Base.Models;
using TorvaNia.Base.Controllers;
using TorvaNia.RxWebApi;
using TorvaNia.RxWebApi.Mockup;
using Xamarin.Forms;
using System.IO;
using System.Net.Http;

namespace TorvaNia.Base.ViewModels
{
    public class BannerCarouselViewModel : INotifyPropertyChanged
    {
        // Field, These are private
        private List<HomeBannerItem> _pages;
        private HomeBannerItem _currentPage;

        /// <summary>
        /// Being async void, this lets the constructor return before loading finishes, so Pages is
        /// null until the first assignment.
        /// </summary>
        public async void GetHomeBannerItemList()
        {
            var pageList = new List<HomeBannerItem>();

            // Falls back to the mockup API when no platform implementation is registered.
            var webApi = DependencyService.Get<IWebApi>() ?? new WebApiMockup();

            List<CompanyPage> pages = HomeController.CompanyInfo.Pages;

            // An empty list is published instead of leaving Pages null, so bindings see a valid
            // empty collection.
            if (pages == null || pages.Count == 0) { Pages = pageList; return; } // Leave if empty

            // Get only first N pages
            var maxPageCount = pages.Count > 6 ? 6 : pages.Count;
            // At most six pages are used; with 9 pages, maxPageCount is 6 and pages 0 to 5 are
            // converted.
            ImageInfo[] imageList = new ImageInfo[maxPageCount];
            for (int i = 0; i < maxPageCount; i++)
            {
                imageList[i] = new ImageInfo();
                imageList[i].imageID = pages[i].iPageImageID;
                // The image ID and extension string are concatenated directly, and the result also
                // serves as the cache file name.
                imageList[i].imageName = String.Concat(pages[i].iPageImageID, pages[i].vcPageImageExtension);
                imageList[i].imageURL = !String.IsNullOrEmpty(pages[i].nvcPageURL) ? pages[i].nvcPageURL : String.Empty;
                imageList[i].imageTitle = !String.IsNullOrEmpty(pages[i].nvcTitle) ? pages[i].nvcTitle : String.Empty;
                imageList[i].imageDesc = !String.IsNullOrEmpty(pages[i].nvcDescription) ? pages[i].nvcDescription : String.Empty;
            }


            foreach (ImageInfo image in imageList)
            {
                // Pages without a positive image ID are skipped, so the banner list can be shorter
                // than the page count.
                if (image.imageID <= 0) continue;

                var hbi = new HomeBannerItem();

                var fileName = image.imageName;
                hbi.ImageLink = image.imageURL;

                // Cached images live in the personal folder under that file name, and an existing
                // file is used without downloading again.
                var path = Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder.Personal)), fileName);
                Console.WriteLine("Image Path: " + path);
                

                if (!File.Exists(path))
                {
                    Console.WriteLine("Path does not exist, getting image and creating...");
                    // Images are fetched one at a time, in page order, so banner order matches
                    // page order.
                    var result = await webApi.Company.GetImage(image, fileName);
                    hbi.ImageSource = result.FilePath;
                }
                else {
                    Console.WriteLine("Path exists and to be referenced.");
                    hbi.ImageSource = path;
                }

                hbi.ImageTitle = image.imageTitle;
                hbi.ImageDesc = image.imageDesc;

                pageList.Add(hbi);
            }

            Pages = pageList;

            CurrentPage = Pages.FirstOrDefault();
        }


        public BannerCarouselViewModel()
        {
            GetHomeBannerItemList();
        }

        // View model properties

        public List<HomeBannerItem> Pages
        {
            get => _pages;
            set
            {
                SetObservableProperty(ref _pages, value);

                // Assigning Pages moves CurrentPage to the first item, or to null for an empty
                // list.
                CurrentPage = Pages.FirstOrDefault();
            }
        }

        public HomeBannerItem CurrentPage
        {
            get => _currentPage;
            set => SetObservableProperty(ref _currentPage, value);
        }

        // Sets up event handling

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetObservableProperty<T>(ref T field, T value,
            [CallerMemberName] string propertyName = "")
        {
            // Uses default equality for T, so assigning the same list instance again raises no
            // event.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }

    }
}

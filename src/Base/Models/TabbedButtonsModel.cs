/*
 * Holds label text and two logo values, on and off, for each of two tab buttons.
 */
using Newtonsoft.Json;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    public class TabbedButtonsModel
    {
        public string Button1Text { get; set; }
        public string Button1LogoOn { get; set; }
        public string Button1LogoOff { get; set; }
        public string Button2Text { get; set; }
        public string Button2LogoOn { get; set; }
        public string Button2LogoOff { get; set; }
    }
}

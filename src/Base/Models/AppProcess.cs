/*
 * Serializable value type describing one app process entry: title, menu groups, icon, action type,
 * target controller or URL, optional data and a label override.
 */
using System;
using Xamarin.Forms;

namespace TorvaNia.Base.Models
{
    [Serializable]
    public struct AppProcess
    {
        public string Title { get; set; }
        public string HomeGroup { get; set; }
        public string DrawerGroup { get; set; }
        public string ImageSource { get; set; }
        public ProcessActionType ActionType { get; set; }
        public string Controller { get; set; }
        public string URL { get; set; }
        public object Data { get; set; }
        public string CustomLabel { get; set; }
    }
}

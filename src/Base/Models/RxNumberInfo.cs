/*
 * Holds one entered Rx number with its autofill flag, result text, entry method and store ID.
 */
namespace TorvaNia.Base.Models
{
    public class RxNumberInfo
    {
        public string RxNumber { get; set; }
        public bool IsAutofill { get; set; }
        public string Result { get; set; }
        public int RxEntryMethod { get; set; }
        public string vcCompanyStoreID { get; set; }
    }
}

/*
 * Ways an Rx number is entered; numbering starts at 1, so Scanned is 2.
 */
namespace TorvaNia.Base.Models
{
    public enum RxEntryMethod
    {
        Typed = 1,
        Scanned,
        SelectedFromProfile
    }
}

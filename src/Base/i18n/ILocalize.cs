/*
 * Exposes the current culture as a CultureInfo through one method.
 */
using System.Globalization;

namespace TorvaNia.Base.i18n
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}

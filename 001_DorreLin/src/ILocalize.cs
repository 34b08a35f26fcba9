/*
 * Platform contract for reading the current culture and setting the app locale.
 */
using System.Globalization;

namespace DorreLin
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}

using System.Globalization;
using System.Threading;
using DorreLin.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(Localize))]
namespace DorreLin.Droid
{
    /// <summary>
    /// The culture of the device's locale, for the app's strings and formats.
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            // Android writes de_DE where .NET wants de-DE; an unknown one falls back to the
            // language alone, then to English.
            string name = Java.Util.Locale.Default.ToString().Replace("_", "-");
            try
            {
                return new CultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(Java.Util.Locale.Default.Language);
                }
                catch (CultureNotFoundException)
                {
                    return new CultureInfo("en");
                }
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}

using DorreLin.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(Fullscreen))]
namespace DorreLin.Droid
{
    /// <summary>
    /// Fullscreen through MainActivity's window flags, on the UI thread.
    /// </summary>
    public class Fullscreen : IFullscreen
    {
        public void ActivateFullscreen()
        {
            MainActivity.Instance?.RunOnUiThread(() => MainActivity.Instance.ActivateFullscreen());
        }

        public void DeactivateFullscreen()
        {
            MainActivity.Instance?.RunOnUiThread(() => MainActivity.Instance.DeactivateFullscreen());
        }
    }
}

/*
 * Hosts a CachedImage whose decode height follows the view's allocated height, and registers
 * gestures through BasePage.AddGestures with true.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace DorreLin
{
	public class SwipeContainer : ContentView
	{
		public BasePage BasePage;

		public SwipeContainer()
		{
			BasePage.AddGestures(this, () => BasePage, true);
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            ((CachedImage)Content).DownsampleHeight = height;

            base.OnSizeAllocated(width, height);
        }
    }
}

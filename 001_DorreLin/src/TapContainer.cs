/*
 * Hosts a CachedImage, registers gestures through BasePage.AddGestures with false, and re-raises
 * tap and double-tap positions as OnTapped and OnDoubleTapped events.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace DorreLin
{
    public class TapEventArgs : EventArgs
    {
        /// <summary>
        /// The setters are internal, so code outside this assembly can only read the position.
        /// </summary>
        public float X { get; internal set; }
        public float Y { get; internal set; }

        public TapEventArgs(float X, float Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }

    public class TapContainer : ContentView
    {
		public BasePage BasePage;

        public event EventHandler<TapEventArgs> OnTapped;
        public event EventHandler<TapEventArgs> OnDoubleTapped;

        public TapContainer()
        {
            // Taps and double taps come from the platform renderer with their position.
            BasePage.AddGestures(this, () => BasePage, false);
        }

        /// <summary>
        /// Content must be a CachedImage or the cast fails; the image then decodes at the height
        /// the view receives.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            ((CachedImage)Content).DownsampleHeight = height;

            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Raises OnTapped only when a handler is attached; with no handler the tap is dropped.
        /// </summary>
        public void OnTapEvent(float x, float y)
        {
            if (OnTapped != null)
                OnTapped(this, new TapEventArgs(x, y));
        }

        public void OnDoubleTapEvent(float x, float y)
        {
            if (OnDoubleTapped != null)
                OnDoubleTapped(this, new TapEventArgs(x, y));
        }
    }
}

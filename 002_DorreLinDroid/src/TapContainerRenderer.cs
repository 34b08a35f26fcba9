/*
 * Renders TapContainer on Android by feeding its touch and generic motion events, and the touches
 * it intercepts from child views, into one GestureDetector. The detector's listener raises single
 * and double tap events with the touch position in pixels relative to the view. The renderer
 * forwards them to the element's OnTapEvent and OnDoubleTapEvent. Handlers are subscribed when the
 * renderer first gets an element and removed when it loses it.
 */
using System;
using Android.Content;
using Android.Views;
using DorreLin;
using DorreLin.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TapContainer), typeof(TapContainerRenderer))]
namespace DorreLin.Droid
{
    /// <summary>
    /// Turns the detector's single and double taps into events with their position in pixels.
    /// </summary>
    public class CustomGestureListener : GestureDetector.SimpleOnGestureListener
    {
        public event EventHandler OnTap;
        public event EventHandler On2Tap;

        // The detector only follows a gesture whose down event was taken.
        public override bool OnDown(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// Called only once the double-tap timeout has passed without a second tap, so a double tap
        /// does not also report a single tap.
        /// </summary>
        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            OnTap?.Invoke(this, new TapEventArgs(e.GetX(), e.GetY()));
            return true;
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            On2Tap?.Invoke(this, new TapEventArgs(e.GetX(), e.GetY()));
            return true;
        }
    }

    public class TapContainerRenderer : ViewRenderer<TapContainer, TapContainerRenderer>
    {
        /// <summary>
        /// One listener and one detector per renderer, created in the constructor and kept for the
        /// renderer's lifetime.
        /// </summary>
        readonly CustomGestureListener _listener;
        readonly GestureDetector _detector;

        public TapContainerRenderer(Context context) : base(context)
        {
            _listener = new CustomGestureListener();
            _detector = new GestureDetector(_listener);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TapContainer> e)
        {
            base.OnElementChanged(e);
            // Handlers are removed on detach and added only on the first attach, so swapping one
            // element for another keeps a single set of handlers.
            if (e.NewElement == null)
            {
                GenericMotion -= HandleGenericMotion;
                Touch -= HandleTouch;
                _listener.OnTap -= HandleOnTap;
                _listener.On2Tap -= HandleOnDoubleTap;
            }
            if (e.OldElement == null)
            {
                GenericMotion += HandleGenericMotion;
                Touch += HandleTouch;
                _listener.OnTap += HandleOnTap;
                _listener.On2Tap += HandleOnDoubleTap;
            }
        }

        void HandleTouch(object sender, TouchEventArgs e)
        {
            _detector.OnTouchEvent(e.Event);
        }

        void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            _detector.OnTouchEvent(e.Event);
        }

        void HandleOnTap(object sender, EventArgs e)
        {
            // The cast holds because the listener raises both events with TapEventArgs.
            Element.OnTapEvent(((TapEventArgs)e).X, ((TapEventArgs)e).Y);
        }

        void HandleOnDoubleTap(object sender, EventArgs e)
        {
            Element.OnDoubleTapEvent(((TapEventArgs)e).X, ((TapEventArgs)e).Y);
        }

        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            _detector.OnTouchEvent(e);
            return false; // allow subviews to handle this, too, closer to the actual spot in the touch
        }
    }
}

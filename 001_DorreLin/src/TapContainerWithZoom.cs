/*
 * Wraps one content view, which it casts to a CachedImage, and turns touch gestures on it into
 * zooming, panning and page navigation. While no zoom is active, swipes and completed pans are
 * sorted by their main direction and passed to BasePage, so BasePage must be set before then. A
 * pinch starts a zoom session: it sets IsInUse, raises OnStarted, scales the content and keeps it
 * in bounds. Pans then move the zoomed content instead of navigating. The current offsets and
 * scale carry over between gestures, and a resize resets them and raises OnFinished.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace DorreLin
{
	// a multi gesture container class that encompasses touch gestures like 
	// swipe, pan, zoom, OnStart, OnFinish etc.
	public class TapContainerWithZoom : ContentView
	{    
		public BasePage BasePage;

		/// <summary>
		/// Translation saved when the last pan or pinch completed; a live pan adds its running
		/// total to it.
		/// </summary>
		private double CurrentXOffset;
		private double CurrentYOffset;
		private double CurrentScale = 1;
		private double StartScale = 1;

		/// <summary>
		/// Last running pan totals, read on completion to choose a swipe direction.
		/// </summary>
		private double translatedX;
		private double translatedY;

		/// <summary>
		/// Stays true from the first pinch until the zoom returns to scale 1 at offset 0, or until
		/// a resize; while false, pans act as swipes.
		/// </summary>
		bool IsInUse;
		/// <summary>
		/// Set when a pinch starts so running pan updates leave the translation to the pinch; the
		/// next pan completion clears it.
		/// </summary>
		bool IsPinch;

		public event EventHandler<TapEventArgs> Tapped;
		public event EventHandler<TapEventArgs> DoubleTapped;
		public event EventHandler OnFinished;
		public event EventHandler OnStarted;

		public TapContainerWithZoom()
		{
			PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer ();
			pinchGesture.PinchUpdated += OnPinchUpdated;
			GestureRecognizers.Add (pinchGesture);

			PanGestureRecognizer panGesture = new PanGestureRecognizer ();
			panGesture.PanUpdated += OnPanUpdated;
			GestureRecognizers.Add (panGesture);

			SwipeGestureRecognizer swipeGesture = new SwipeGestureRecognizer ();
			swipeGesture.Direction = SwipeDirection.Up | SwipeDirection.Down | SwipeDirection.Left | SwipeDirection.Right;
			swipeGesture.Swiped += OnSwiped;
			GestureRecognizers.Add (swipeGesture);

			TapGestureRecognizer tap = new TapGestureRecognizer ();
			tap.Tapped += OnTapEvent;
			GestureRecognizers.Add (tap);

			TapGestureRecognizer doubleTap = new TapGestureRecognizer ();
			doubleTap.NumberOfTapsRequired = 2;    
			doubleTap.Tapped += OnDoubleTapEvent;
			GestureRecognizers.Add (doubleTap);
		}

		protected override void OnSizeAllocated(double width, double height)
		{    
			// Any resize drops the zoom back to scale 1, centred, with no translation.
			this.Content.Scale = 1;
			this.Content.TranslationX = 0;
			this.Content.TranslationY = 0;
			this.Content.AnchorX = 0.5;
			this.Content.AnchorY = 0.5;
			this.CurrentXOffset = this.Content.TranslationX;
			this.CurrentYOffset = this.Content.TranslationY;
			this.CurrentScale = 1;
			// The zoom is over, so drags act as swipes again.
			if (IsInUse) {
				IsInUse = false;
				if (OnFinished != null) {
					OnFinished (this, null);
				}
			}

			// Throws InvalidCastException if Content is not a CachedImage.
			var image = (CachedImage)this.Content;
			image.DownsampleHeight = height;

			base.OnSizeAllocated(width, height);
		}

		// handler for swipe events on images
		void OnSwiped (object sender, SwipedEventArgs e)
		{			
			switch (e.Direction) {
			case SwipeDirection.Left:
				BasePage.OnSwipeLeft ();
				break;
			case SwipeDirection.Right:
				BasePage.OnSwipeRight ();
				break;
			case SwipeDirection.Up:
				BasePage.OnSwipeUp ();
				break;
			case SwipeDirection.Down:
				BasePage.OnSwipeDown ();
				break;
			}			
		}
			
		void OnPinchUpdated (object sender, PinchGestureUpdatedEventArgs e)
		{ 
			if (e.Status == GestureStatus.Started) {
				this.StartScale = this.Content.Scale;
				// Top-left anchor lets translation alone place the scaled content, which the
				// bounds below depend on.
				this.Content.AnchorX = 0;
				this.Content.AnchorY = 0;

				var origin_x = this.Content.AnchorY * this.Content.Height;
				var origin_y = this.Content.AnchorX * this.Content.Width;

				IsPinch = true;
				if (!IsInUse) {
					IsInUse = true;
					if (OnStarted != null) {
						OnStarted (this, null);
					}
				}
			}

			if (e.Status == GestureStatus.Running) {
				// Update scale				
				this.CurrentScale += (e.Scale - 1) * this.StartScale;
				this.CurrentScale = Math.Max (1, this.CurrentScale);

				var renderedX = this.Content.X + this.CurrentXOffset;
				var deltaX = renderedX / this.Width;
				var deltaWidth = this.Width / (this.Content.Width * this.StartScale);
				// Turns the pinch origin, a fraction of the container, into a fraction of the
				// scaled content by removing its rendered offset and scale.
				var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

				var renderedY = this.Content.Y + this.CurrentYOffset;
				var deltaY = renderedY / this.Height;
				var deltaHeight = this.Height / (this.Content.Height * this.StartScale);
				var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

				// Moves the content so that the point under the fingers stays put; with width 400,
				// originX 0.5 and scale going from 1 to 1.5, the offset moves by -100.
				var targetX = this.CurrentXOffset - (originX * this.Content.Width) * (this.CurrentScale - this.StartScale);
				var targetY = this.CurrentYOffset - (originY * this.Content.Height) * (this.CurrentScale - this.StartScale);

				// Bounds run from -(size × (scale − 1)) to 0, so the content keeps covering the
				// container; at scale 1 the only value left is 0.
				this.Content.TranslationX =
					targetX.Clamp (-this.Content.Width * (this.CurrentScale - 1), 0);
				this.Content.TranslationY =
					targetY.Clamp (-this.Content.Height * (this.CurrentScale - 1), 0);

				this.Content.Scale = this.CurrentScale;
			}
			if (e.Status == GestureStatus.Completed) {
				// Store the translation delta's of the wrapped image.
				this.CurrentXOffset = this.Content.TranslationX;
				this.CurrentYOffset = this.Content.TranslationY;				

				// Pinching back down to scale 1 brings the offsets to 0 as well, which ends the
				// session.
				if ((this.CurrentXOffset == 0) && (this.CurrentYOffset == 0) && (this.CurrentScale == 1)) {					
					IsInUse = false;
					if (OnFinished != null) {
						OnFinished (this, null);
					}
				}
			}
		}		
			
		void OnPanUpdated (object sender, PanUpdatedEventArgs e)
		{
			if (!IsInUse) {
				var image = (View)sender;
				switch (e.StatusType) {
				case GestureStatus.Running:
					try {
						translatedX = e.TotalX;
						translatedY = e.TotalY;
					} catch (Exception ex) {
					}
					break;
				case GestureStatus.Completed:
					// The larger axis wins: TotalX -80 with TotalY 30 gives a left swipe. Equal
					// sizes or no movement trigger nothing.
					if ((translatedX < 0) && (Math.Abs (translatedX) > Math.Abs (translatedY))) {
						BasePage.OnSwipeLeft ();
					} else if ((translatedX > 0) && (translatedX > Math.Abs (translatedY))) {
						BasePage.OnSwipeRight ();
					} else if ((translatedY < 0) && (Math.Abs (translatedY) > Math.Abs (translatedX))) {
						BasePage.OnSwipeUp ();
					} else if ((translatedY > 0) && (translatedY > Math.Abs (translatedX))) {
						BasePage.OnSwipeDown ();
					}
					// Returns so that navigation pans never reach the zoom panning below.
					return;
				}
			}

			switch (e.StatusType) {
			case GestureStatus.Running:
				if (IsPinch) {
					break;
				}
				// Same bounds as a pinch: at scale 2 and width 400 the range is -400 to 0.
				this.Content.TranslationX =
					Math.Max (Math.Min (0, this.CurrentXOffset + e.TotalX), -Math.Abs (this.Content.Width * (this.CurrentScale - 1)));
				this.Content.TranslationY =
					Math.Max (Math.Min (0, this.CurrentYOffset + e.TotalY), -Math.Abs (this.Content.Height * (this.CurrentScale - 1)));
				break;

			case GestureStatus.Completed:
				if (!IsPinch) {
					// Store the translation
					this.CurrentXOffset = this.Content.TranslationX;
					this.CurrentYOffset = this.Content.TranslationY;
				} else { 
					// The pinch already saved its offsets when it completed, so here only the flag
					// is cleared.
					IsPinch = false;
				}
				break;
			}
		}			

		public void OnTapEvent (object sender, EventArgs e)
		{
		}

		public void OnDoubleTapEvent (object sender, EventArgs e)
		{
		}
	}
}

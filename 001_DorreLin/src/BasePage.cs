using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// Base of the status pages: the views swiped through up and down, the swipes and double
    /// taps that the image containers hand on, the orientation, and the messages subscribed
    /// while the page is shown.
    /// </summary>
    public class BasePage : ContentPage
    {
        public SystemViewModel SystemViewModel;

        public List<View> ViewSwipes = new List<View>();
        public List<bool> ViewHasGotAScale = new List<bool>();
        public int CurrentSwipe;
        public int LastSwipe;

        public bool IsInPortraitMode;
        /// <summary>
        /// True during the size allocation in which the orientation changed, and on the first.
        /// </summary>
        public bool PortraitModeChanged;

        private bool sizeAllocated;
        private bool statusHidden;

        public BasePage()
        {
            SystemViewModel = ((App)Application.Current).AppData.SystemViewModel;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            bool portrait = width < height;
            PortraitModeChanged = !sizeAllocated || portrait != IsInPortraitMode;
            IsInPortraitMode = portrait;
            sizeAllocated = true;

            if (PortraitModeChanged)
                Resources["labelStyle"] = Application.Current.Resources[portrait ? "labelPortrait" : "labelLandscape"];
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((App)Application.Current).OnResumeHandler += HandleResume;
            HandleReceivedMessages();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((App)Application.Current).OnResumeHandler -= HandleResume;
            UnsubscribeMessages();
        }

        void HandleResume(object sender, EventArgs e)
        {
            OnResume();
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void HideStatus()
        {
        }

        protected virtual void ShowStatus()
        {
        }

        /// <summary>
        /// Shows the view that CurrentSwipe points at and hides the one that LastSwipe points at.
        /// </summary>
        protected virtual void ViewSwipe(bool Down)
        {
            ViewSwipes[LastSwipe].IsVisible = false;
            ViewSwipes[CurrentSwipe].IsVisible = true;
        }

        protected virtual void LineSwipe(bool Left)
        {
        }

        public virtual void HandleReceivedMessages()
        {
        }

        /// <summary>
        /// Drops every message that the status pages subscribe to while shown.
        /// </summary>
        public virtual void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<object>(this, "SystemStatusInfoReady");
            MessagingCenter.Unsubscribe<object>(this, "SystemStatusInfoCancelled");
            MessagingCenter.Unsubscribe<object, int>(this, "SetTourPosFromPanInfo");
        }

        public void OnSwipeUp()
        {
            LastSwipe = CurrentSwipe;
            CurrentSwipe = (CurrentSwipe + 1) % ViewSwipes.Count;
            ViewSwipe(false);
        }

        public void OnSwipeDown()
        {
            LastSwipe = CurrentSwipe;
            CurrentSwipe = (CurrentSwipe - 1 + ViewSwipes.Count) % ViewSwipes.Count;
            ViewSwipe(true);
        }

        public void OnSwipeLeft()
        {
            LineSwipe(true);
        }

        public void OnSwipeRight()
        {
            LineSwipe(false);
        }

        /// <summary>
        /// A double tap on an image view hides the status column; the next one shows it again.
        /// </summary>
        public void OnDoubleTap()
        {
            if (statusHidden)
                ShowStatus();
            else
                HideStatus();
            statusHidden = !statusHidden;
        }

        /// <summary>
        /// Hands the swipes on an image container to its page, and with doubleTap its double
        /// taps too.
        /// </summary>
        public static void AddGestures(View container, Func<BasePage> basePage, bool doubleTap)
        {
            foreach (SwipeDirection direction in new[] { SwipeDirection.Left, SwipeDirection.Right, SwipeDirection.Up, SwipeDirection.Down })
            {
                var swipe = new SwipeGestureRecognizer { Direction = direction };
                swipe.Swiped += (sender, e) =>
                {
                    switch (e.Direction)
                    {
                        case SwipeDirection.Left: basePage().OnSwipeLeft(); break;
                        case SwipeDirection.Right: basePage().OnSwipeRight(); break;
                        case SwipeDirection.Up: basePage().OnSwipeUp(); break;
                        case SwipeDirection.Down: basePage().OnSwipeDown(); break;
                    }
                };
                container.GestureRecognizers.Add(swipe);
            }
            if (!doubleTap)
                return;
            var doubleTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTapGesture.Tapped += (sender, e) => basePage().OnDoubleTap();
            container.GestureRecognizers.Add(doubleTapGesture);
        }
    }
}

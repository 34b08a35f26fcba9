/*
 * Runs a page that shows one live image per entry in SystemViewModel.Lines, a map view, a system
 * status label and an alarm label, with swipes switching between the image list and the map. The
 * constructor builds a tappable image for each line and starts a 500 ms timer that repaints the
 * labels and line frames from the shared SystemViewModel while this page is on top. Taps on a line
 * image push LinePage. Other taps request status details, acknowledge alarms or disconnect, and a
 * status request ends when a SystemStatusInfoReady or SystemStatusInfoCancelled message arrives.
 * The swipe overrides from BasePage switch views, choose which image the view model refreshes and
 * cycle through maps, while HideStatus, ShowStatus and OnSizeAllocated all set the width of the
 * grid's first column.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorreLin
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SystemPage : BasePage
    {
        /// <summary>
        /// Fetched once from AppData in the constructor; the connection flags written in
        /// OnAppearing, OnBackButtonPressed and OnDisconnectTapped go through this reference.
        /// </summary>
        LoginViewModel LoginViewModel;

        static Stopwatch stopWatch = new Stopwatch();
        
        public SystemPage ()
		{
			InitializeComponent ();

            LoginViewModel = ((App)Application.Current).AppData.LoginViewModel;

            // ViewSwipes and ViewHasGotAScale are filled in step, one entry per swipeable view, so
            // index 0 is the line overview and index 1 the map; swipeBar.Init later receives this
            // count of two.
            ViewSwipes.Add(lineOverview);
            ViewHasGotAScale.Add(false);
            ViewSwipes.Add(imageMap);
            ViewHasGotAScale.Add(false);

            // Only the live image starts with refresh on, matching the line overview at index 0;
            // ViewSwipe later keeps at most one of the live and map flags set.
            SystemViewModel.RefreshLiveImage = true;
            SystemViewModel.RefreshPanoramaImage = false;
            SystemViewModel.RefreshMapImage = false;
            SystemViewModel.RefreshVisCamImage = false;
            SystemViewModel.RefreshSectorImage = false;
            SystemViewModel.RefreshVisSectorImage = false;

            SystemViewModel.RotateLines = true;

            // One recognizer instance is shared by every overview image; the handler tells the
            // images apart by the sender's StyleId, not by which recognizer fired.
            TapGestureRecognizer overviewTap = new TapGestureRecognizer();
            overviewTap.Tapped += OnOverviewImageTapped;

            // Add tap gesture recognizer and set ID
            OverviewImage overviewImage;
            int i = 0;
            foreach (LineViewModel LineData in SystemViewModel.Lines)
            {
                overviewImage = new OverviewImage
                {
                    Text = LineData.LineName,
                };
                overviewImage.AddGestureRecognizer(overviewTap);
                // Stores the zero-based position in SystemViewModel.Lines, e.g. the third line
                // gets "2"; OnOverviewImageTapped parses the sender's StyleId back into
                // CurrentLine, and UpdateUIItems pairs Children[i] with Lines[i] by the same
                // order.
                overviewImage.FrameStyleId = i.ToString();
                lineOverview.Children.Add(overviewImage);
                i++;
            }

            BindingContext = SystemViewModel;
            // The notification icon binds to the notification view model, not to SystemViewModel
            // like the rest of the page.
            notificationIcon.BindingContext = ((App)Application.Current).AppData.NotificationViewModel;

            imageMap.BasePage = this;
            BasePage.AddGestures(lineOverview, () => this, false);

            // Polls every 500 ms while this page is on the navigation stack; a page that was left
            // stops its timer, so it is not kept alive. Work is marshalled to the main thread
            // because it touches views.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    // only update UI when this is the current page
                    if (Navigation.NavigationStack.Count < 2 ||
                        !(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] is SystemPage)) 
                    { 
                        // A skipped tick leaves labels and frames as they were; they are repainted
                        // on the first tick after this page is on top again, for example after
                        // returning from LinePage.
                        return; 
                    }

                    // update UI items
                    UpdateUIItemsNeedingConnectionStatus();
                    UpdateUIItems();
                });

                return Navigation.NavigationStack.Contains(this); // True = Repeat again, False = Stop the timer
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Layout is only changed when the orientation flips, not on every size pass. Portrait
            // gives the status column a 6:19 share and the header 0.15 star; landscape restores
            // Auto and 5:19. A hidden status column stays collapsed; ShowStatus widens it again.
            if (PortraitModeChanged)
            {
                if (IsInPortraitMode)
                {
                    // change system header layout
                    grid.RowDefinitions.ElementAt(0).Height = new GridLength(0.15, GridUnitType.Star);
                    if (statusStack.IsVisible)
                        grid.ColumnDefinitions.ElementAt(0).Width = new GridLength(6, GridUnitType.Star);
                }
                else
                {
                    grid.RowDefinitions.ElementAt(0).Height = GridLength.Auto;
                    if (statusStack.IsVisible)
                        grid.ColumnDefinitions.ElementAt(0).Width = new GridLength(5, GridUnitType.Star);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // reinit fullscreen
            DependencyService.Get<IFullscreen>().ActivateFullscreen();

            // Reset on every appearance, including each return from LinePage or NotificationPage.
            LoginViewModel.AutoInitConnectionSuccess = false;

            // The bar is reinitialised with the number of swipeable views each time the page
            // appears.
            swipeBar.Init(ViewSwipes.Count);
            swipeBar.Show();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        protected override void OnResume()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            ((App)Application.Current).CloseClientConnection();
            LoginViewModel.AutoInitConnection = false;
            base.OnBackButtonPressed();
            // Returning false leaves the back press to the default handling, which pops this page;
            // the client connection is closed and automatic connection switched off before that.
            return false;
        }


        /// <summary>
        /// Selects a line and opens its detail page: RotateLines is switched off, CurrentLine is
        /// set from the tapped image's id, and LinePage is pushed. A StyleId that is not an integer
        /// string makes int.Parse throw.
        /// </summary>
        public void OnOverviewImageTapped(object sender, EventArgs args)
        {
            var overviewImage = (View)sender;

            SystemViewModel.RotateLines = false;

            SystemViewModel.CurrentLine = int.Parse(overviewImage.StyleId);

            GoToLinePage();
            return;
        }

        public void OnDisconnectTapped(object sender, EventArgs args)
        {
            // PopAsync is not awaited, so the connection is closed while the pop is still in
            // progress.
            Navigation.PopAsync();
            ((App)Application.Current).CloseClientConnection();
            LoginViewModel.AutoInitConnection = false;
        }

        /// <summary>
        /// Requests status details only when no request is running and the current line reports a
        /// system error; the spinner shown here stays up until HandleReceivedMessages receives
        /// SystemStatusInfoReady or SystemStatusInfoCancelled.
        /// </summary>
        public void OnStatusTapped(object sender, EventArgs args)
        {
            if (SystemViewModel.StatusIsRunning)
                return;
            if (SystemViewModel.Lines[SystemViewModel.CurrentLine].LineData.ErrorStateSumSystem == ErrorState.Error)
            {
                SystemViewModel.GetStatusInfo = true;
                activityIndicator.IsRunning = true;
                activityIndicatorFrame.IsVisible = true;
            }
        }

        /// <summary>
        /// Only user level 1 can acknowledge, and only while the current line is in main alarm;
        /// confirming sets QuitAlarm on every line, not just the current one.
        /// </summary>
        public async void OnAlarmTapped(object sender, EventArgs args)
        {
            if (LoginViewModel.Userlevel == 1 && 
                SystemViewModel.Lines[SystemViewModel.CurrentLine].LineData.AlarmStateSumLine == AlarmState.MainAlarm)
            {
                if (await DisplayAlert(DorreLin.Resources.StringResources.DorreLin_Message_Quit_Title, DorreLin.Resources.StringResources.DorreLin_Message_Quit_Text_All, DorreLin.Resources.StringResources.DorreLin_Message_Yes, DorreLin.Resources.StringResources.DorreLin_Message_No))
                {
                    foreach (var LineData in SystemViewModel.Lines)
                    {
                        LineData.QuitAlarm = true;
                    }
                }

                // Fullscreen is re-applied after the dialog closes, whatever the answer.
                DependencyService.Get<IFullscreen>().ActivateFullscreen();
            }
        }

        public void OnNotificationTapped(object sender, EventArgs args)
        {
            Navigation.PushAsync(new NotificationPage());
        }

        void GoToLinePage()
        {
            Navigation.PushAsync(new LinePage());
        }

        /// <summary>
        /// update UI items which are requiring an established connection to the service
        /// </summary>
        void UpdateUIItemsNeedingConnectionStatus()
        {
            // Checks run in priority order: a system error wins over any mode, then setup,
            // internal manual and external manual modes, and only standard operation gives
            // okColor. Example: ErrorStateSumSystem Error while in SETUP_MODE shows the error
            // text, not the setup text.
            if (SystemViewModel.ConnectionState == ErrorState.OK)
            {
                Color color = (Color)App.Current.Resources["okColor"];
                // The label reads the system prefix, then ": ", then the state text chosen below.
                string statusText = DorreLin.Resources.StringResources.DorreLin_Label_System + ": ";

                // system status error ?
                if (SystemViewModel.ErrorStateSumSystem == ErrorState.Error)
                {
                    color = (Color)App.Current.Resources["errorColor"];
                    statusText += DorreLin.Resources.StringResources.DorreLin_Status_Error;
                }
                // system status ok, but operation Mode not Standard ?
                else if (SystemViewModel.OperationMode == Mode.SETUP_MODE)
                {
                    color = (Color)App.Current.Resources["errorColor"];
                    statusText += DorreLin.Resources.StringResources.DorreLin_Mode_Setup;
                }
                else if (SystemViewModel.OperationMode == Mode.MANU_MODE_INT)
                {
                    color = (Color)App.Current.Resources["errorColor"];
                    statusText += DorreLin.Resources.StringResources.DorreLin_Mode_Manu_Int;
                }
                else if (SystemViewModel.OperationMode == Mode.MANU_MODE_EXT)
                {
                    color = (Color)App.Current.Resources["errorColor"];
                    statusText += DorreLin.Resources.StringResources.DorreLin_Mode_Manu_Ext;
                }
                else
                {
                    // all green, no alerts
                    statusText += DorreLin.Resources.StringResources.DorreLin_Status_OK;
                }

                systemStatusLabel.SetLabelText(statusText);
                systemStatusLabel.SetFrameColor(color);
            }
            else
            {
                // Without a connection the label shows only the connection error, whatever the
                // system error and mode values are.
                systemStatusLabel.SetLabelText(DorreLin.Resources.StringResources.DorreLin_ConnectionStatus_Error);
                systemStatusLabel.SetFrameColor((Color)App.Current.Resources["errorColor"]);
            }
        }

        /// <summary>
        /// update UI items which are requiring an established connection to the view service
        /// </summary>
        void UpdateUIItems()
        {
            // Set alarm status text
            string alarmText = "";
            Color alarmColor;
            // Any alarm state other than PreAlarm and MainAlarm falls to the default and shows the
            // no-alarm text and colour.
            switch (SystemViewModel.AlarmStateSumSystem)
            {
                case AlarmState.PreAlarm:
                    alarmText = DorreLin.Resources.StringResources.DorreLin_Status_PreAlarm;
                    alarmColor = (Color)App.Current.Resources["preAlarmColor"];
                    break;
                case AlarmState.MainAlarm:
                    alarmText = DorreLin.Resources.StringResources.DorreLin_Status_MainAlarm;
                    alarmColor = (Color)App.Current.Resources["mainAlarmColor"];
                    break;
                default:
                    alarmText = DorreLin.Resources.StringResources.DorreLin_Status_NoAlarm;
                    alarmColor = (Color)App.Current.Resources["noAlarmColor"];
                    break;
            }
            alarmStatusLabel.SetLabelText(alarmText);
            alarmStatusLabel.SetFrameColor(alarmColor);

            int i = 0;
            foreach (LineViewModel LineData in SystemViewModel.Lines)
            {
                // Images and lines are matched by position; if there are more lines than images,
                // the remaining lines are skipped for this tick.
                if (lineOverview.Children.Count <= i) { return; }
                OverviewImage overviewImage = (OverviewImage)lineOverview.Children[i];

                // Without a new data package the frame keeps its last image and colour, unless the
                // line reports a connection error or is not connected, in which case it turns
                // errorColor and shows the connection error text in place of the line name.
                if (!LineData.LineData.NewDataReady)
                {
                    // no data package for the line
                    if (LineData.ConnectionState == ErrorState.Error || !SystemViewModel.Lines[i].Connected)
                    {
                        overviewImage.FrameColor = (Color)App.Current.Resources["errorColor"];
                        overviewImage.Text = DorreLin.Resources.StringResources.DorreLin_ConnectionStatus_Error;
                    }
                    i++;
                    continue;
                }

                // Cleared before the data is used, so each package is drawn once; later ticks take
                // the branch above until NewDataReady is set again.
                LineData.LineData.NewDataReady = false;
                // set live image as data source
                overviewImage.ImageByteSource = LineData.LineData.LiveImageBuffer;
                // Restores the line name over any connection error text shown earlier.
                overviewImage.Text = LineData.LineName;

                // set status color depending on line status
                // set banner in alarm cases
                switch (LineData.LineData.AlarmStateSumLine)
                {
                    // Frame colour precedence per line: pre-alarm, then main alarm, then line
                    // error, then setup or either manual mode (errorColor), otherwise okColor;
                    // e.g. a line in main alarm that also reports an error shows mainAlarmColor.
                    case AlarmState.PreAlarm:
                        overviewImage.FrameColor = (Color)App.Current.Resources["preAlarmColor"];
                        break;
                    case AlarmState.MainAlarm:
                        overviewImage.FrameColor = (Color)App.Current.Resources["mainAlarmColor"];
                        break;
                    default:
                        if (LineData.LineData.ErrorStateSumLine == ErrorState.Error)
                        {
                            overviewImage.FrameColor = (Color)App.Current.Resources["errorColor"];
                        }
                        else
                        {
                            switch (LineData.LineData.OperationMode)
                            {
                                case Mode.SETUP_MODE:
                                case Mode.MANU_MODE_INT:
                                case Mode.MANU_MODE_EXT:
                                    overviewImage.FrameColor = (Color)App.Current.Resources["errorColor"];
                                    break;
                                default:
                                    overviewImage.FrameColor = (Color)App.Current.Resources["okColor"];
                                    break;
                            }
                        }
                        break;
                }

                i++;
                continue;
            }
        }

        /// <summary>
        /// Slides the status stack and logo left by the stack's current width over 750 ms, then
        /// hides the stack and collapses column 0 to zero width by replacing the ColumnDefinition
        /// rather than editing it. As an async void override, callers do not wait for the
        /// animation.
        /// </summary>
        protected async override void HideStatus()
        {
            double Width = statusStack.Width;
            await Task.WhenAll(
                statusStack.TranslateTo(-Width, 0, 750, Easing.CubicOut),
                logo.TranslateTo(-Width, 0, 750, Easing.CubicOut)
                );
            statusStack.IsVisible = false;
            grid.ColumnDefinitions[0] = new ColumnDefinition { Width = new GridLength(0, GridUnitType.Absolute) };
        }

        /// <summary>
        /// Reverses HideStatus: column 0 is reopened first (5 star, or 6 in portrait to match
        /// OnSizeAllocated) and the stack made visible, so it has room before it slides back from
        /// its hidden offset to 0 over 750 ms.
        /// </summary>
        protected async override void ShowStatus()
        {
            grid.ColumnDefinitions[0] = new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) };
            if (IsInPortraitMode)
            {
                grid.ColumnDefinitions[0] = new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) };
            }
            statusStack.IsVisible = true;
            await Task.WhenAll(
                statusStack.TranslateTo(0, 0, 750, Easing.CubicOut),
                logo.TranslateTo(0, 0, 750, Easing.CubicOut)
                );
        }

        /// <summary>
        /// The view is read from CurrentSwipe as it stands before base.ViewSwipe runs; both refresh
        /// flags are cleared and only the one for that view is set again, so the live and map
        /// images are never both marked for refresh.
        /// </summary>
        protected override void ViewSwipe(bool Down)
        {
            var view = ViewSwipes[CurrentSwipe];
            // Invalidate Image on each swipe
            SystemViewModel.RefreshMapImage = false;
            SystemViewModel.RefreshLiveImage = false;

            if (view == lineOverview)
            {
                SystemViewModel.RefreshLiveImage = true;
            }
            else if (view == imageMap)
            {
                SystemViewModel.RefreshMapImage = true;
            }

            base.ViewSwipe(Down);

            // Moved after the base call, so the bar shows the CurrentSwipe value the base left.
            swipeBar.MoveToPosition(CurrentSwipe);
        }

        /// <summary>
        /// Horizontal swipes act only on the map view, where they cycle CurrentMap through the map
        /// count in the first line's config; on the line overview nothing happens and the base is
        /// not called.
        /// </summary>
        protected override void LineSwipe(bool Left)
        {
            if (ViewSwipes[CurrentSwipe] == imageMap)
            {
                // With one map or none there is nothing to cycle, so base.LineSwipe is skipped as
                // well.
                if (SystemViewModel.Lines[0].LineConfig.bAppNumMaps <= 1)
                {
                    return;
                }
                // Example with bAppNumMaps 3: from map 0 a left swipe gives -1 and wraps to 2;
                // from map 2 a right swipe gives 3 and wraps to 0.
                int num = SystemViewModel.CurrentMap;
                if (Left)
                {
                    num--;
                    if (num < 0)
                    {
                        num = SystemViewModel.Lines[0].LineConfig.bAppNumMaps - 1;
                    }
                }
                else
                {
                    num++;
                    if (num >= SystemViewModel.Lines[0].LineConfig.bAppNumMaps)
                    {
                        num = 0;
                    }
                }
                SystemViewModel.CurrentMap = num;

                base.LineSwipe(Left);
            }

        }

        /// <summary>
        /// Adds two subscriptions on top of the base ones, both with this page as subscriber. Only
        /// the ready message checks that this page is on top; the cancel message always hides the
        /// spinner.
        /// </summary>
        public override void HandleReceivedMessages()
        {
            base.HandleReceivedMessages();

            // Message for ststus information ready
            MessagingCenter.Subscribe<object>(this, "SystemStatusInfoReady", async sender =>
            {
                // only update UI when this is the current page
                if (Navigation.NavigationStack.Count < 2 ||
                    !(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] is SystemPage))
                {
                    return;
                }
                activityIndicator.IsRunning = false;
                activityIndicatorFrame.IsVisible = false;
                // The alert text comes from the view model's GetStatusInfoString, and fullscreen
                // is re-applied once the alert is dismissed.
                await DisplayAlert(DorreLin.Resources.StringResources.DorreLin_Status_Error, SystemViewModel.GetStatusInfoString(), "OK");
                DependencyService.Get<IFullscreen>().ActivateFullscreen();
                return;
            });

            // Message for ststus information cancelled
            MessagingCenter.Subscribe<object>(this, "SystemStatusInfoCancelled", sender =>
            {
                activityIndicator.IsRunning = false;
                activityIndicatorFrame.IsVisible = false;
                return;
            });
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void UnsubscribeMessages()
        {
            base.UnsubscribeMessages();
        }
    }
}

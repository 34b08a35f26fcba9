/*
 * Turns a drag over an image into one of nine SNKCmd values and shows a matching highlight box
 * over an arrow grid laid on the image. Pan updates go to OnDragUpdated, which fits the image into
 * the container, splits the fitted area into thirds and picks a command by region. When the
 * command changes it raises OnPressed and calls ShowSNKCmd. The image size comes from the image's
 * Success event and the container size from OnSizeAllocated, so both must have arrived before the
 * ratio math means anything. Taps run ShowArrowGrid, which fades the grid in and out unless
 * ShowSNKCmd cancels it, and both visual methods do nothing unless IsManuMode is true, while
 * OnPressed is raised in any mode.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorreLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LongPressContainer : ContentView
    {
        /// <summary>
        /// Last command reported to OnPressed; ShowArrowGrid reads it to decide whether to fade the
        /// grid out.
        /// </summary>
        SNKCmd CurrentSNKCmd;
        public BasePage BasePage;

        double containerHeight;
        double containerWidth;
        /// <summary>
        /// Original pixel size of the loaded image, written by the Success handler below; both stay
        /// 0 until it fires.
        /// </summary>
        double imageHeight;
        double imageWidth;
        /// <summary>
        /// Gates ShowArrowGrid and ShowSNKCmd only; OnDragUpdated still works out commands and
        /// raises OnPressed when this is false.
        /// </summary>
        public bool IsManuMode { get; set;}

        public LongPressContainer()
        {
            InitializeComponent();
            image.Success += (sender, e) =>
            {
                imageHeight = e.ImageInformation.OriginalHeight;
                imageWidth = e.ImageInformation.OriginalWidth;
            };
            IsManuMode = false;

            // The lambda reads the BasePage field each time it is invoked, so a page assigned
            // after construction is the one it returns.
            BasePage.AddGestures(this, () => BasePage, true);
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += (sender, e) => OnDragUpdated(e);
            GestureRecognizers.Add(pan);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnTapEvent();
            GestureRecognizers.Add(tap);
        }

        public async void ShowArrowGrid(bool delayedVersion=true)
        {
            if(!IsManuMode)
            {
                return;
            }
            // Scales the image to fit inside the container while keeping its aspect ratio. For
            // example, a 300x400 container and a 600x400 image give ratioh 1 and ratiow 0.5, so
            // ratio 0.5 and a 300x200 grid.
            var ratioh = containerHeight / imageHeight;
            var ratiow = containerWidth / imageWidth;
            var ratio = Math.Min(ratioh, ratiow);
            arrowGrid.HeightRequest = imageHeight * ratio;
            arrowGrid.WidthRequest = imageWidth * ratio;

            // Delays in milliseconds: wait before showing, fade-in duration, hold time, fade-out
            // duration.
            int delay1 = 700;
            int delay2 = 500;
            int delay3 = 3000;
            int delay4 = 1000;

            if(!delayedVersion)
            {
                delay1 = 0;
            }

            await Task.Delay(delay1);
            arrowGrid.IsVisible = true;
            // A drag cancels the fades and sets the grid itself; the grid is then left as it set it.
            if (await arrowGrid.FadeTo(0.5,(uint)delay2))
                return;
            // After the hold, the grid fades out only while no direction is held; the ||
            // short-circuits so a held direction leaves the grid showing without starting the
            // fade.
            await Task.Delay(delay3);
            if (CurrentSNKCmd != SNKCmd.WAIOSNK_STOP || await arrowGrid.FadeTo(0, (uint)delay4))
                return;
            // Reached only when the fade-out ran to its end without being cancelled.
            arrowGrid.IsVisible = false;
        }

        public void ShowSNKCmd(SNKCmd cmd)
        {
            if (!IsManuMode)
            {
                return;
            }
            // Stops any fade still running from ShowArrowGrid, which then returns early, so it
            // cannot undo the opacity set here.
            arrowGrid.CancelAnimations();
            // A new direction first hides the box of the one before, through STOP.
            if (cmd != SNKCmd.WAIOSNK_STOP)
                ShowSNKCmd(SNKCmd.WAIOSNK_STOP);
            // The recursive call for STOP goes one level deep, since STOP itself does not recurse;
            // a direction case then shows the grid again at half opacity after STOP hid it.
            switch (cmd)
            {
                // STOP hides the highlight boxes. The other cases switch their one box on.
                case SNKCmd.WAIOSNK_STOP:
                    box_left_up.IsVisible = false;
                    box_up.IsVisible = false;
                    box_right_up.IsVisible = false;
                    box_left.IsVisible = false;
                    box_right.IsVisible = false;
                    box_left_down.IsVisible = false;
                    box_down.IsVisible = false;
                    box_right_down.IsVisible = false;
                    arrowGrid.Opacity = 0;
                    arrowGrid.IsVisible = false;
                    break;
                case SNKCmd.WAIOSNK_PAN_LEFT:
                    box_left.IsVisible = true;
                    arrowGrid.Opacity = 0.5;
                    arrowGrid.IsVisible = true;

                    break;
                case SNKCmd.WAIOSNK_PAN_RIGHT:
                    box_right.IsVisible = true;
                    arrowGrid.Opacity = 0.5;
                    arrowGrid.IsVisible = true;
                    break;
                case SNKCmd.WAIOSNK_TILT_DOWN:
                    box_down.IsVisible = true;
                    arrowGrid.Opacity = 0.5;
                    arrowGrid.IsVisible = true;
                    break;
                case SNKCmd.WAIOSNK_TILT_DOWN_PAN_LEFT:
                    box_left_down.IsVisible = true;
                    arrowGrid.Opacity = 0.5;
                    arrowGrid.IsVisible = true;
                    break;
                case SNKCmd.WAIOSNK_TILT_DOWN_PAN_RIGHT:
                    box_right_down.IsVisible = true;
                    arrowGrid.Opacity = 0.5;
                    arrowGrid.IsVisible = true;
                    break;
                case SNKCmd.WAIOSNK_TILT_UP:
                    box_up.IsVisible = true;
                    arrowGrid.Opacity = 0.5;
                    arrowGrid.IsVisible = true;
                    break;
                case SNKCmd.WAIOSNK_TILT_UP_PAN_LEFT:
                    box_left_up.IsVisible = true;
                    arrowGrid.Opacity = 0.5;
                    arrowGrid.IsVisible = true;
                    break;
                case SNKCmd.WAIOSNK_TILT_UP_PAN_RIGHT:
                    box_right_up.IsVisible = true;
                    arrowGrid.Opacity = 0.5;
                    arrowGrid.IsVisible = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the size used by the fit ratio in ShowArrowGrid and OnDragUpdated, and has the
        /// image decoded at the container's height.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            containerHeight = height;
            containerWidth = width;
            image.DownsampleHeight = height;
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Raised with the new command whenever the drag region changes, when a drag ends or is
        /// cancelled, and from OnMoveUpEvent.
        /// </summary>
        public event EventHandler<DragEventArgs> OnPressed;

        public void OnDragUpdated(Xamarin.Forms.PanUpdatedEventArgs e)
        {
            // Used only on the non-iOS branch to turn the dp thresholds into pixels through
            // Metrics_ConvertDpToPixels.
            var dps = DependencyService.Get<IHelpers>();

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // Starting from STOP means a drag that stays in the centre region raises no
                    // event until it leaves it.
                    CurrentSNKCmd = SNKCmd.WAIOSNK_STOP;
                    break;
                case GestureStatus.Running:
                    var ratioh = containerHeight / imageHeight;
                    var ratiow= containerWidth / imageWidth;
                    var ratio = Math.Min(ratioh, ratiow);
                    var displayHeight = imageHeight * ratio;
                    var displayWidth= imageWidth * ratio;
                    arrowGrid.HeightRequest =displayHeight;
                    arrowGrid.WidthRequest = displayWidth;
                    double offsetLeft;
                    double offsetRight;
                    double offsetUp;
                    double offsetDown;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        //Android 和 iOS 在实现时的坐标系统略有不同
                        offsetLeft = displayWidth / 3 + (containerWidth - displayWidth) / 2;
                        // Thresholds sit at one third and two thirds of the fitted image, shifted
                        // by the empty margin on each side. For example, a 300 wide container with
                        // a 200 wide image gives a margin of 50, so offsetLeft is 116.7 and
                        // offsetRight is 183.3.
                        offsetRight = displayWidth / 1.5 + (containerWidth - displayWidth) / 2;
                        offsetUp = displayHeight / 3 + (containerHeight - displayHeight) / 2;
                        offsetDown = displayHeight / 1.5 + (containerHeight - displayHeight) / 2;

                    }
                    else
                    {
                        // Same thresholds as on iOS, but offset by this view's X and Y and cast to
                        // int before conversion, so fractions of a dp are dropped.
                        offsetLeft = dps.Metrics_ConvertDpToPixels((int)(X + displayWidth / 3 + (containerWidth - displayWidth) / 2));
                        offsetRight = dps.Metrics_ConvertDpToPixels((int)(X + displayWidth / 1.5 + (containerWidth - displayWidth) / 2));
                        offsetUp = dps.Metrics_ConvertDpToPixels((int)(Y + displayHeight / 3 + (containerHeight - displayHeight) / 2));
                        offsetDown = dps.Metrics_ConvertDpToPixels((int)(Y + displayHeight / 1.5 + (containerHeight - displayHeight) / 2));
                    }
                    SNKCmd newCmd;
                    // The total pan offset is sorted into a 3x3 grid: left, middle or right by X,
                    // then up, middle or down by Y. The middle cell is STOP, and a value equal to
                    // a threshold counts as the middle band.
                    if (e.TotalX < offsetLeft)
                    {
                        if (e.TotalY < offsetUp)
                        {
                            newCmd = SNKCmd.WAIOSNK_TILT_UP_PAN_LEFT;
                        }
                        else if (e.TotalY > offsetDown)
                        {
                            newCmd = SNKCmd.WAIOSNK_TILT_DOWN_PAN_LEFT;
                        }
                        else
                        {
                            newCmd = SNKCmd.WAIOSNK_PAN_LEFT;
                        }
                    }
                    else if (e.TotalX > offsetRight)
                    {
                        if (e.TotalY < offsetUp)
                        {
                            newCmd = SNKCmd.WAIOSNK_TILT_UP_PAN_RIGHT;
                        }
                        else if (e.TotalY > offsetDown)
                        {
                            newCmd = SNKCmd.WAIOSNK_TILT_DOWN_PAN_RIGHT;
                        }
                        else
                        {
                            newCmd = SNKCmd.WAIOSNK_PAN_RIGHT;
                        }
                    }
                    else
                    {
                        if (e.TotalY < offsetUp)
                        {
                            newCmd = SNKCmd.WAIOSNK_TILT_UP;
                        }
                        else if (e.TotalY > offsetDown)
                        {
                            newCmd = SNKCmd.WAIOSNK_TILT_DOWN;
                        }
                        else
                        {
                            newCmd = SNKCmd.WAIOSNK_STOP;
                        }
                    }
                    // Commands are reported only on change, so a steady drag inside one region
                    // raises OnPressed once.
                    if (newCmd != CurrentSNKCmd)
                    {
                        CurrentSNKCmd = newCmd;
                        if (OnPressed != null)
                        {
                            OnPressed(this, new DragEventArgs(CurrentSNKCmd));
                        }
                        ShowSNKCmd(CurrentSNKCmd);
                    }
                    break;
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    // A finished or cancelled drag always reports STOP, even when STOP was already
                    // the current command.
                    CurrentSNKCmd = SNKCmd.WAIOSNK_STOP;
                    if (OnPressed != null)
                    {
                        OnPressed(this, new DragEventArgs(CurrentSNKCmd));
                    }
                    ShowSNKCmd(CurrentSNKCmd);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ends the current command the same way a completed drag does, for callers outside the pan
        /// gesture.
        /// </summary>
        public void OnMoveUpEvent()
        {
            CurrentSNKCmd = SNKCmd.WAIOSNK_STOP;
            if (OnPressed != null)
            {
                OnPressed(this, new DragEventArgs(CurrentSNKCmd));
            }
            ShowSNKCmd(CurrentSNKCmd);
        }

        public void OnTapEvent()
        {
            // A tap shows the grid without the 700 ms delay; it still does nothing outside manual
            // mode.
            ShowArrowGrid(false);
        }
    }
}

// Stand-in for Xamarin.Forms' Android platform: the services Forms asks the platform for (main
// thread, timers, animation ticker, named sizes, text measuring, opening links) and the device
// information, without drawing anything.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorreLin.Host
{
    public class HostPlatform : IPlatformServices
    {
        readonly MainThread mainThread;

        public HostPlatform(MainThread mainThread)
        {
            this.mainThread = mainThread;
        }

        /// <summary>
        /// Every link the app asked to open, in order.
        /// </summary>
        public readonly List<Uri> OpenedUris = new List<Uri>();

        public bool IsInvokeRequired => !mainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Dark here, whatever the host machine's settings; on Android, Forms reports the
        /// device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action)
        {
            mainThread.BeginInvoke(action);
        }

        public Ticker CreateTicker()
        {
            return new HostTicker(mainThread);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>
        /// A rough size for what Android would draw: text at about half its font size per
        /// character, a row of 48 for controls.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? "";
            double width = Math.Max(48, text.Length * 8 + 16);
            if (view is Entry || view is Picker)
                width = 160;
            if (!double.IsInfinity(widthConstraint))
                width = Math.Min(width, widthConstraint);
            return new SizeRequest(new Size(width, 48));
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Throws here, where Android Forms downloads the stream, so images from a URI never
            // load on the host.
            throw new NotSupportedException("The host has no network for images.");
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Throws here; on Android, Forms returns the app's isolated storage.
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            OpenedUris.Add(uri);
        }

        public void QuitApplication()
        {
            Environment.Exit(0);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                // The timers of an app whose process has ended stop with it.
                if (mainThread.HasQuit)
                    timer.Dispose();
                mainThread.BeginInvoke(() =>
                {
                    if (!callback())
                        timer.Dispose();
                });
            }, null, interval, interval);
        }
    }

    /// <summary>
    /// Drives Forms' animations from the main thread, about 60 times a second.
    /// </summary>
    public class HostTicker : Ticker
    {
        readonly MainThread mainThread;
        Timer timer;

        public HostTicker(MainThread mainThread)
        {
            this.mainThread = mainThread;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ =>
            {
                if (mainThread.HasQuit)
                    DisableTimer();
                mainThread.BeginInvoke(() => SendSignals());
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public class HostDeviceInfo : DeviceInfo
    {
        public Size ScreenSize = new Size(800, 450);

        public override Size PixelScreenSize => ScreenSize;

        public override Size ScaledScreenSize => ScreenSize;

        /// <summary>
        /// Fixed at 1, so pixel and scaled sizes are the same; on Android the factor is the screen
        /// density.
        /// </summary>
        public override double ScalingFactor => 1;
    }

    public class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}

/*
 * Hosts the Xamarin.Forms app on Android and connects it to push notifications, runtime
 * permissions and a file debug log. OnCreate sets up the window and theme, initializes the image
 * loader and Forms, and loads App. It then hooks process-wide exception handlers that write to the
 * debug log, starts Firebase, creates the notification channel and requests a push token. A tapped
 * notification arrives either in the launch intent or, if the activity is already running, in
 * OnNewIntent; both mark it on the notification view model when a "PageName" extra is present. The
 * permission checks only start a request and report false; the answer comes later through
 * OnRequestPermissionsResult, which updates the settings or notification view model.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFImageLoading.Config;
using FFImageLoading.Forms.Platform;
using Firebase;
using Firebase.Messaging;
using System;
using Android.Runtime;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DorreLin.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using StatusBarVisibility = Android.Views.StatusBarVisibility;
using R = Android.Resource;
using Task = System.Threading.Tasks.Task;
using Application = Android.App.Application;

namespace DorreLin.Droid
{
    [Activity(LaunchMode = LaunchMode.SingleTop,
              Label = "FDS Client",
              Icon = "@mipmap/ic_launcher",
              RoundIcon = "@mipmap/ic_launcher_round",
              Theme = "@style/splashscreen",
              MainLauncher = true,
              ScreenOrientation = ScreenOrientation.FullSensor,
              ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static Android.Views.View decorview;
        public static int screenheight;

        /// <summary>
        /// Request codes passed to RequestPermissions and matched by the switch in
        /// OnRequestPermissionsResult; they must stay distinct, or one grant would be handled as
        /// the other.
        /// </summary>
        private const int RequestWriteExternalStorageId = 0;
        private const int RequestPostNotifications = 1;

        static readonly string TAG = "MainActivity";

        /// <summary>
        /// The messaging service posts its notifications on this channel id, so it must equal the
        /// id registered in CreateNotificationChannel.
        /// </summary>
        internal static readonly string CHANNEL_ID = "com.elvazo.dorrelin.notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// Set at the start of OnCreate; the messaging service reaches the activity through it with
        /// a null check, since the service can run when no activity has been created.
        /// </summary>
        internal static MainActivity Instance
        {
            get; private set;
        }

        protected override void OnCreate(Bundle bundle)
        {
            Instance = this;

            // Both layouts are assigned before base.OnCreate, which uses them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.toolbar;

            if ((int)Build.VERSION.SdkInt >= 21)
            {
                // Zeroes a private status bar height in the Forms base class through reflection,
                // looking the field up under either of two names; if neither exists, the
                // null-conditional skips the write silently.
                var field = typeof(FormsAppCompatActivity).GetField("statusBarHeight",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (field == null)
                    field = typeof(FormsAppCompatActivity).GetField("_statusBarHeight",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                field?.SetValue(this, 0);
            }
            if ((int)Build.VERSION.SdkInt >= 28)
            {
                Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.Default;
            }

            // The feature request has to come before any content, so it sits before base.OnCreate;
            // SetTheme then replaces the splash theme named in the attribute with the main theme
            // before the base class builds its views.
            Window.RequestFeature(WindowFeatures.ActionBar);
            SetTheme(Resource.Style.MainTheme);

            base.OnCreate(bundle);

            // The image loader is set up once here, before Forms and the app that renders cached
            // images start.
            CachedImageRenderer.Init(true);
            var config = new Configuration();
            config.StreamChecksumsAsKeys = false;
            config.DelayInMs = 0;
            FFImageLoading.ImageService.Instance.Initialize(config);

            Xamarin.Forms.Forms.Init(this, bundle);
            
            LoadApplication(new App());

            // Hooked after LoadApplication because each handler logs through DoDebugLogging, which
            // casts Application.Current to App to read the logging setting.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledException;

            // A notification tap while the app was not running starts the activity with the
            // service's "PageName" extra; only its presence matters, since its value is a random
            // number.
            Bundle extras = this.Intent.Extras;
            if (extras != null)
            {
                DoDebugLogging("DEBUG", "OnNewIntent - Nicht NUll");
                String data = extras.GetString("PageName");

                if (!String.IsNullOrEmpty(data))
                    ((App)Xamarin.Forms.Application.Current).AppData.NotificationViewModel.NotificationTapped = true;
            }
            else
            {
                DoDebugLogging("DEBUG", "OnNewIntent - NUll");
            }

            // Firebase is started before the token is requested; the token reaches
            // OnSuccessListener and is broadcast from there.
            FirebaseApp.InitializeApp(this);
            CreateNotificationChannel();
            FirebaseMessaging.Instance.GetToken().AddOnSuccessListener(new OnSuccessListener());
        }

        /// <summary>
        /// With SingleTop launch mode and the ClearTop flag the service sets, a notification tapped
        /// while the activity exists is delivered here instead of creating a new instance.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // The running activity is handed the tapped notification's intent; it becomes the
            // activity's Intent, so its extras are read below.
            Intent = intent;
            Bundle extras = this.Intent.Extras;
            if (extras != null)
            {
                String data = extras.GetString("PageName");

                if (!String.IsNullOrEmpty(data))
                    ((App)Xamarin.Forms.Application.Current).AppData.NotificationViewModel.NotificationTapped = true;
            }
        }

        protected override void OnDestroy()
        {
            // The handlers hang on static events, so an activity that the system recreates removes
            // its own.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironmentOnUnhandledException;
            base.OnDestroy();
        }


        /// <summary>
        /// Only logs the event, its exception and one level of inner exception; nothing marks the
        /// exception handled, so handling continues as it would without this subscriber.
        /// </summary>
        private void AndroidEnvironmentOnUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            DoDebugLogging("EXCEPTION", "AndroidEnvironment - " + e.ToString());
            if (e.Exception != null)
                DoDebugLogging("EXCEPTION", "AndroidEnvironment - " + e.Exception.ToString());

            if (e.Exception.InnerException != null)
                DoDebugLogging("EXCEPTION", "AndroidEnvironment - " + e.Exception.InnerException.ToString());
        }

        /// <summary>
        /// Logs the exception of a task whose fault was never observed, then its inner exception;
        /// the exception is not marked observed here.
        /// </summary>
        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            DoDebugLogging("EXCEPTION", "TaskScheduler - " + e.ToString());
            if (e.Exception != null)
                DoDebugLogging("EXCEPTION", "TaskScheduler - " + e.Exception.ToString());

            if (e.Exception.InnerException != null)
                DoDebugLogging("EXCEPTION", "TaskScheduler - " + e.Exception.InnerException.ToString());
        }

        /// <summary>
        /// ExceptionObject is typed as object, not necessarily an Exception, so it is logged
        /// through ToString.
        /// </summary>
        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            DoDebugLogging("EXCEPTION", "CurrentDomain - " + e.ToString());
            if(e.ExceptionObject != null)
                DoDebugLogging("EXCEPTION", "CurrentDomain - " + e.ExceptionObject.ToString());
        }

        /// <summary>
        /// ORs six system UI flags into the current visibility, so flags set elsewhere survive;
        /// immersive sticky mode hides the status and navigation bars until a swipe shows them
        /// briefly, and the screen is kept on.
        /// </summary>
        public void ActivateFullscreen()
        {
            var uiOptions = (int) Window.DecorView.SystemUiVisibility;
            uiOptions |= (int) SystemUiFlags.HideNavigation;
            uiOptions |= (int) SystemUiFlags.LayoutStable;
            uiOptions |= (int) SystemUiFlags.ImmersiveSticky;
            uiOptions |= (int) SystemUiFlags.Fullscreen;
            uiOptions |= (int) SystemUiFlags.LayoutHideNavigation;
            uiOptions |= (int) SystemUiFlags.LayoutFullscreen;

            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }

        /// <summary>
        /// Clears exactly the six flags and the keep-screen-on flag that ActivateFullscreen sets,
        /// leaving any other visibility flags as they were.
        /// </summary>
        public void DeactivateFullscreen()
        {
            var uiOptions = (int) Window.DecorView.SystemUiVisibility;
            uiOptions &= ~(int)SystemUiFlags.HideNavigation;
            uiOptions &= ~(int)SystemUiFlags.LayoutStable;
            uiOptions &= ~(int)SystemUiFlags.ImmersiveSticky;
            uiOptions &= ~(int)SystemUiFlags.Fullscreen;
            uiOptions &= ~(int)SystemUiFlags.LayoutHideNavigation;
            uiOptions &= ~(int)SystemUiFlags.LayoutFullscreen;

            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
            Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }

        /// <summary>
        /// Appends one line per call to Documents/ELVAZO/Log/yyyy_MM/yyyy_MM_dd.log, only while
        /// debug logging is switched on in settings.
        /// </summary>
        public void DoDebugLogging(string cat, string message)
        {
            if (!((App)Xamarin.Forms.Application.Current).AppData.LoginViewModel.SettingsViewModel.DoDebugLogging)
                return;

            // Under the public Documents folder each month gets its own directory named yyyy_MM,
            // created on demand below, and each day gets its own yyyy_MM_dd.log file.
            var path = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).ToString(), "ELVAZO");
            path = System.IO.Path.Combine(path, "Log");
            path = System.IO.Path.Combine(path, DateTime.Today.ToString("yyyy_MM"));

            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path = System.IO.Path.Combine(path, DateTime.Today.ToString("yyyy_MM_dd") + ".log");

                // AppendText creates the file when it is missing, so the first line of a day
                // starts a new file.
                StreamWriter sw = File.AppendText(path);

                // Each line holds the local time with milliseconds, the category in brackets, a
                // tab and the message, for example "[EXCEPTION]" followed by "CurrentDomain - "
                // and the text.
                sw.WriteLine("{0} [{1}]\t{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"), cat, message);
                sw.Close();
            }
            catch (Exception e)
            {
                // Logging funktioniert in diesem Fall nicht, also den Fehler einfach ignorieren
            }     
        }

        /// <summary>
        /// Below API 33 notifications need no runtime permission and true is returned; otherwise
        /// false means a request is pending, not refused, and the outcome arrives under
        /// RequestPostNotifications.
        /// </summary>
        public bool GetNotificationPermission()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 33)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                {
                    String[] permissions = { Android.Manifest.Permission.PostNotifications };
                    RequestPermissions(permissions, RequestPostNotifications);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same pattern for storage from API 23: false means a request has been
        /// started, and OnRequestPermissionsResult switches debug logging on or off once the user
        /// answers.
        /// </summary>
        public bool GetDebugLoggingPermission()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
                {
                    String[] permissions = {Android.Manifest.Permission.WriteExternalStorage};
                    RequestPermissions(permissions, RequestWriteExternalStorageId);
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Only the first result is checked, as each request asks for one permission; an empty
        /// array, as from a cancelled request, counts as a refusal.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            switch (requestCode)
            {
                case RequestWriteExternalStorageId:
                {
                    if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    {
                        ((App)Xamarin.Forms.Application.Current).AppData.LoginViewModel.SettingsViewModel.DoDebugLogging = true;
                        // The setting is turned on first because DoDebugLogging returns early
                        // while it is off; this marker line is the first entry written.
                        DoDebugLogging("INFO", "------------ Debug Log: On -------------");
                    }     
                    else
                        ((App)Xamarin.Forms.Application.Current).AppData.LoginViewModel.SettingsViewModel.DoDebugLogging = false;
                        
                    break;
                }
                case RequestPostNotifications:
                {
                    if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    {
                        // After a grant the token is requested again, its result is again
                        // broadcast by OnSuccessListener, and the view model is told that
                        // activation succeeded.
                        FirebaseMessaging.Instance.GetToken().AddOnSuccessListener(new OnSuccessListener());
                        ((App)Xamarin.Forms.Application.Current).AppData.NotificationViewModel.FirebaseActivationSuccess();
                    }
                    else
                        ((App)Xamarin.Forms.Application.Current).AppData.NotificationViewModel.FirebaseActivationFailed(false);

                    break;
                }
            }
        }

        void CreateNotificationChannel()
        {
            // Channels exist from Android 8; earlier versions post notifications without one.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            // Maximum importance, vibration and full content on the lock screen apply to every
            // notification posted on CHANNEL_ID.
            var channel = new NotificationChannel(CHANNEL_ID, "Urgent", NotificationImportance.Max);
            channel.EnableVibration(true);
            channel.LockscreenVisibility = NotificationVisibility.Public;
            // Register the channel with the system; you can't change the importance
            // or other notification behaviors after this
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }

    /// <summary>
    /// Receives the token from the Play Services task and broadcasts it as "TokenRefreshed". Like
    /// OnNewToken in the messaging service, it sends with an object-typed sender, so a single
    /// subscription for object senders catches tokens from both.
    /// </summary>
    class OnSuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
    {
        public void OnSuccess(Java.Lang.Object result)
        {
            Xamarin.Forms.MessagingCenter.Send((object)this, "TokenRefreshed", result.ToString());
        }
    }
}

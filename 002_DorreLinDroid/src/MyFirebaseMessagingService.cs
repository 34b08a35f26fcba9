/*
 * Receives push messages and token updates. Each message is reduced to a title and text, taken
 * from the data payload when it has entries and otherwise from the notification payload, then
 * wrapped in an app Notification stamped with the current UTC time. When the app is not in the
 * foreground or the screen is locked, the record is prepended to a JSON list in shared
 * preferences, the launcher badge count grows by one, and a system notification is posted whose
 * tap reopens MainActivity. Otherwise the device vibrates, plays the notification sound and passes
 * the record to the running app through MessagingCenter as "Notification".
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using Newtonsoft.Json;
using Xamarin.Forms;
using XamarinShortcutBadger;
using Application = Android.App.Application;
using Console = System.Console;
using Random = System.Random;
using Task = System.Threading.Tasks.Task;

namespace DorreLin.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] {"com.google.firebase.MESSAGING_EVENT"})]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        // Cap on the saved list; SaveNotification drops the oldest entry once a new one pushes the
        // list over it.
        private static int MAX_NOTIFICATIONS = 50;

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            Log.Debug(TAG, "Update Token: " + token);

            // Instance is null when the service runs without the activity, and the log line is
            // then skipped.
            MainActivity.Instance?.DoDebugLogging("FIREBASE", "MyFirebaseMessagingService Token: " + token);
            MessagingCenter.Send((object)this, "TokenRefreshed", token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            PowerManager pm = (PowerManager) GetSystemService(PowerService);
            // The wake lock turns the screen on as the message arrives and is held until the end
            // of this method.
            PowerManager.WakeLock wakeLock = pm.NewWakeLock(WakeLockFlags.ScreenDim | WakeLockFlags.AcquireCausesWakeup, "DorreLin");
            wakeLock.Acquire();

            NotificationManager notificationManager = GetSystemService(NotificationService) as NotificationManager;

            String title;
            String messageText;

            // A data payload takes precedence and must hold both "title" and "message", since the
            // indexer throws on a missing key.
            if (message.Data.Count > 0)
            {
                title = message.Data["title"];
                messageText = message.Data["message"];
            }
            else
            {
                title = message.GetNotification().Title;
                messageText = message.GetNotification().Body;
            }

            // The round-trip "O" format keeps the UTC marker in the timestamp string.
            Notification notification = new Notification(title, messageText, true, DateTime.UtcNow.ToString("O"));

            if (!GetIsAppInForeground(this.ApplicationContext))
            {
                SaveNotification(this.ApplicationContext, notification);
                IncreaseBadgeCount(this.ApplicationContext);

                // The number from 0 to 999 serves as PendingIntent request code, notification id
                // and "PageName" value. Distinct request codes keep earlier intents from being
                // overwritten, while a repeated number replaces the earlier notification that has
                // the same id.
                int rand = new Random().Next(0, 1000);

                Intent intent = new Intent(this, typeof(MainActivity));
                // Together with MainActivity's SingleTop mode, ClearTop routes the tap to
                // OnNewIntent of a running activity.
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.PutExtra("PageName", $"{rand}");

                // Immutable is required for PendingIntents from Android 12.
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, rand, intent, PendingIntentFlags.Immutable);

                Android.App.Notification notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.icon_notification)
                    .SetColor(Android.Graphics.Color.Transparent)
                    .SetContentTitle(title)
                    .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageText))
                    .SetContentText(messageText)
                    .SetPriority(NotificationCompat.PriorityMax)
                    .SetContentIntent(pendingIntent)
                    .SetAutoCancel(true)
                    .SetVisibility(NotificationCompat.VisibilityPublic)
                    .SetCategory("CATEGORY_MESSAGE")
                    .SetVibrate(new long[] { 0, 2000, 1000, 2000, 1000, 2000 })
                    .Build();

                // Default sound and lights are set on the built notification rather than through
                // the builder.
                notificationBuilder.Defaults = (NotificationDefaults)(NotificationCompat.DefaultSound | NotificationCompat.DefaultLights);
                notificationManager.Notify(rand, notificationBuilder);
            }
            else
            {
                // In the foreground a single 2000 ms pulse is played, with -1 meaning no repeat,
                // using alarm usage attributes.
                Vibrator vibrator = (Vibrator)ApplicationContext.GetSystemService(VibratorService);
                AudioAttributes audioAttributes = new AudioAttributes.Builder().SetUsage(AudioUsageKind.Alarm).Build();

                if (vibrator.HasVibrator)
                {
                    vibrator.Vibrate(new long[] { 0, 2000 }, -1, audioAttributes);
                }

                Android.Media.AudioManager audioManager = GetSystemService(AudioService) as Android.Media.AudioManager;

                // The sound plays only in normal ringer mode, so silent and vibrate modes stay
                // quiet.
                if (audioManager.RingerMode == Android.Media.RingerMode.Normal)
                {
                    Android.Media.MediaPlayer player = Android.Media.MediaPlayer.Create(ApplicationContext, RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                    if (player != null)
                    {
                        // The player is released once the sound has played.
                        player.Completion += (sender, e) => player.Release();
                        player.Start();
                    }
                }

                MessagingCenter.Send((object)this, "Notification", notification);
            }

            wakeLock.Release();
        }

        // True only when the process has foreground importance and no lock screen is restricting
        // input, so a message on a locked screen takes the system notification path.
        private static bool GetIsAppInForeground(Context context)
        {
            ActivityManager.RunningAppProcessInfo myProcess = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(myProcess);
            if (myProcess.Importance != Android.App.Importance.Foreground)
                return false;

            return !((KeyguardManager)context.GetSystemService(Context.KeyguardService)).InKeyguardRestrictedInputMode();
        }

        // Keeps the badge count in shared preferences across messages: it is read with 0 as the
        // default, incremented, written with Apply and shown on the launcher icon, so a stored 2
        // becomes 3.
        private static int IncreaseBadgeCount(Context context)
        {
            ISharedPreferences sharedPreferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
            int badgeCount = sharedPreferences.GetInt("DorreLin.Droid_Firebase_BadgeCount", 0);
            badgeCount++;
            ISharedPreferencesEditor editor = sharedPreferences.Edit();
            editor.PutInt("DorreLin.Droid_Firebase_BadgeCount", badgeCount);
            editor.Apply();
            ShortcutBadger.ApplyCount(context, badgeCount);

            return badgeCount;
        }

        private static void SaveNotification(Context context, Notification notification)
        {
            ISharedPreferences sharedPrefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
            String notificationsString = sharedPrefs.GetString("DorreLin.Droid_Firebase_NotificationItems", "");
            ObservableCollection<Notification> notifications = new ObservableCollection<Notification>();

            // A stored "null", which serializing a null list produces, is treated like an empty
            // string.
            if (!String.IsNullOrEmpty(notificationsString) && notificationsString != "null")
            {
                notifications = JsonConvert.DeserializeObject<ObservableCollection<Notification>>(notificationsString);
            }

            // The list is kept newest first; with one insert per call, removing a single last item
            // holds it at the cap, so 50 saved plus one gives 51, trimmed back to 50.
            notifications.Insert(0, notification);

            if (notifications.Count > MAX_NOTIFICATIONS)
            {
                notifications.RemoveAt(notifications.Count - 1);
            }

            ISharedPreferencesEditor editor = sharedPrefs.Edit();
            editor.PutString("DorreLin.Droid_Firebase_NotificationItems", JsonConvert.SerializeObject(notifications));
            editor.Apply();
        }
    }
}

/*
 * Android side of push notifications, registered with DependencyService. Activation checks for
 * Play services, enables auto-init and, when notification permission is already granted, requests
 * a token and reports success to NotificationViewModel. Deactivation turns auto-init off and
 * deletes the token. The badge count and received notifications persist in the default shared
 * preferences as an int and a JSON array, and the count is mirrored on the launcher icon through
 * ShortcutBadger.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using AndroidX.Core.App;
using DorreLin.Droid;
using Firebase;
using Firebase.Messaging;
using Newtonsoft.Json;
using Xamarin.Forms;
using XamarinShortcutBadger;
using Application = Android.App.Application;

[assembly: Dependency(typeof(FirebaseService))]
namespace DorreLin.Droid
{
    /// <summary>
    /// Push notifications through Firebase. The badge count and the list of messages received in
    /// the background are kept under the preferences keys that MyFirebaseMessagingService writes.
    /// </summary>
    public class FirebaseService : IFirebase
    {
        /// <summary>
        /// Changing either key loses what is stored, since reads fall back to 0 and an empty list.
        /// </summary>
        const string BadgeCountKey = "DorreLin.Droid_Firebase_BadgeCount";
        const string NotificationItemsKey = "DorreLin.Droid_Firebase_NotificationItems";

        /// <summary>
        /// Looked up on each use rather than cached.
        /// </summary>
        static ISharedPreferences Preferences => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        /// <summary>
        /// Resolved through the running App on each access, so callers need Application.Current to
        /// be the App.
        /// </summary>
        static NotificationViewModel NotificationViewModel => ((App)Xamarin.Forms.Application.Current).AppData.NotificationViewModel;

        public void Init()
        {
            FirebaseApp.InitializeApp(Application.Context);
        }

        public bool IsPlayServicesAvailable()
        {
            return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context) == ConnectionResult.Success;
        }

        public void ActivateFirebaseService()
        {
            // Without Play services, failure is reported and auto-init is left untouched.
            if (!IsPlayServicesAvailable())
            {
                NotificationViewModel.FirebaseActivationFailed(true);
                return;
            }

            FirebaseMessaging.Instance.AutoInitEnabled = true;
            // Without the permission yet, the answer arrives in MainActivity.OnRequestPermissionsResult.
            if (MainActivity.Instance.GetNotificationPermission())
            {
                // The token arrives later through OnSuccessListener; success is reported right
                // away, before the token is there.
                FirebaseMessaging.Instance.GetToken().AddOnSuccessListener(new OnSuccessListener());
                NotificationViewModel.FirebaseActivationSuccess();
            }
        }

        public void DeactivateFirebaseService()
        {
            FirebaseMessaging.Instance.AutoInitEnabled = false;
            FirebaseMessaging.Instance.DeleteToken();
        }

        public void CheckAuthorization()
        {
            // Only a granted permission leads to a call; a missing one reports nothing.
            if (MainActivity.Instance.GetNotificationPermission())
                NotificationViewModel.FirebaseActivationSuccess();
        }

        /// <summary>
        /// Zeroes the stored count, clears the launcher badge and removes all of this app's shown
        /// notifications; the stored message list is kept.
        /// </summary>
        public void ResetBadge()
        {
            ISharedPreferencesEditor editor = Preferences.Edit();
            editor.PutInt(BadgeCountKey, 0);
            editor.Apply();
            ShortcutBadger.RemoveCount(Application.Context);
            NotificationManagerCompat.From(Application.Context).CancelAll();
        }

        public void LoadData(out int badgeCount, out ObservableCollection<Notification> notificationItems)
        {
            badgeCount = Preferences.GetInt(BadgeCountKey, 0);
            string items = Preferences.GetString(NotificationItemsKey, "");
            // Nothing saved yet gives "" and an empty list. JsonConvert.SerializeObject writes
            // "null" for a null collection, so a list saved as null also loads back empty.
            notificationItems = String.IsNullOrEmpty(items) || items == "null"
                ? new ObservableCollection<Notification>()
                : JsonConvert.DeserializeObject<ObservableCollection<Notification>>(items);
        }

        public void SaveData(int badgeCount, ObservableCollection<Notification> notificationItems)
        {
            ISharedPreferencesEditor editor = Preferences.Edit();
            editor.PutInt(BadgeCountKey, badgeCount);
            editor.PutString(NotificationItemsKey, JsonConvert.SerializeObject(notificationItems));
            // Apply writes the preferences asynchronously, while the badge on the icon is set at
            // once.
            editor.Apply();
            ShortcutBadger.ApplyCount(Application.Context, badgeCount);
        }

        public void SendMyOwnTestNotification()
        {
            Context context = Application.Context;
            Intent intent = new Intent(context, typeof(MainActivity));
            // ClearTop brings an existing MainActivity to the front instead of stacking a new one,
            // and the extra names the page to open.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("PageName", "NotificationPage");
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.Immutable);

            Android.App.Notification notification = new NotificationCompat.Builder(context, MainActivity.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.icon_notification)
                .SetContentTitle("FDS Client")
                .SetContentText("Test")
                .SetPriority(NotificationCompat.PriorityMax)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true)
                .Build();
            // The fixed NOTIFICATION_ID makes each test notification replace the previous one
            // shown with that id.
            NotificationManagerCompat.From(context).Notify(MainActivity.NOTIFICATION_ID, notification);
        }
    }
}

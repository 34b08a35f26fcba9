// Stand-ins for the Android services behind the app's platform interfaces (IHelpers,
// IFullscreen, ILocalize, IFirebase, IStoreSettings). The settings and the push list live in one
// file, so that they outlive a run as Android's shared preferences do.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DorreLin.Host
{
    public class HostStoreSettings : IStoreSettings
    {
        /// <summary>
        /// Where the settings are kept; set before the app starts.
        /// </summary>
        public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dorrelin-host", "settings.json");

        static readonly object sync = new object();

        static Dictionary<string, object> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, object>();
            // The whole file is read again on every read and write, where Android's shared
            // preferences load once and keep the values in memory.
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>();
        }

        static T Read<T>(string key, T defaultValue)
        {
            lock (sync)
            {
                return Load().TryGetValue(key, out object value) && value != null ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            }
        }

        static void Write(string key, object value)
        {
            lock (sync)
            {
                Dictionary<string, object> settings = Load();
                settings[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
        }

        public void WriteString(string key, string value) => Write(key, value);
        public string ReadString(string key) => Read(key, "");
        public void WriteBool(string key, bool value) => Write(key, value);
        public bool ReadBool(string key) => Read(key, false);
        // A byte is kept as an int, as on Android.
        public void WriteByte(string key, byte value) => Write(key, (int)value);
        public byte ReadByte(string key) => (byte)Read(key, 0);
        public void WriteInt(string key, int value) => Write(key, value);
        public int ReadInt(string key) => Read(key, 0);
    }

    public class HostHelpers : IHelpers
    {
        public readonly List<string> Log = new List<string>();
        public readonly List<string> Toasts = new List<string>();
        public bool LoggingPermission = true;

        public void Logging_WriteLine(string cat, string message)
        {
            lock (Log)
                Log.Add(string.Format("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, cat, message));
        }

        public bool Logging_GetPermission() => LoggingPermission;

        public void Logging_Device(string message) => Logging_WriteLine("DEVICE", message);

        public string GetVersionNumber() => typeof(App).Assembly.GetName().Version.ToString(3);

        public string GetBuildNumber() => typeof(App).Assembly.GetName().Version.Revision.ToString();

        // One device-independent pixel is one pixel on this screen.
        public int Metrics_ConvertDpToPixels(int dpValue) => dpValue;

        public int Metrics_ConvertPixelsToDp(float pixelValue) => (int)pixelValue;

        public void Alerts_ShowLongAlert(string message)
        {
            lock (Toasts)
                Toasts.Add(message);
        }

        public void Alerts_ShowShortAlert(string message) => Alerts_ShowLongAlert(message);

        public string ConvertToDeviceShortDateFormat(DateTime inputDateTime) => inputDateTime.ToString("d", CultureInfo.CurrentCulture);

        public string ConvertToDeviceTimeFormat(DateTime inputDateTime) => inputDateTime.ToString("t", CultureInfo.CurrentCulture);

        public string ConvertToDeviceDateTimeFormat(DateTime inputDateTime) => inputDateTime.ToString("g", CultureInfo.CurrentCulture);
    }

    public class HostFullscreen : IFullscreen
    {
        public bool IsFullscreen;

        public void ActivateFullscreen() => IsFullscreen = true;

        public void DeactivateFullscreen() => IsFullscreen = false;
    }

    public class HostLocalize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
        }
    }

    /// <summary>
    /// Stand-in for the push service: no messages come from outside; Deliver and NewToken hand
    /// the app a message and a token the way the Android service does while the app is in the
    /// foreground. Badge and list are kept under the keys the Android service writes.
    /// </summary>
    public class HostFirebase : IFirebase
    {
        const string BadgeCountKey = "DorreLin.Droid_Firebase_BadgeCount";
        const string NotificationItemsKey = "DorreLin.Droid_Firebase_NotificationItems";

        readonly HostStoreSettings store = new HostStoreSettings();

        public string Token = "host-token-1";
        public bool NotificationsAllowed = true;
        public bool Active;

        public void Init()
        {
        }

        public bool IsPlayServicesAvailable() => true;

        public void ActivateFirebaseService()
        {
            Active = true;
            if (!NotificationsAllowed)
            {
                ((App)Application.Current).AppData.NotificationViewModel.FirebaseActivationFailed(false);
                return;
            }
            NewToken(Token);
        }

        public void DeactivateFirebaseService()
        {
            Active = false;
        }

        public void CheckAuthorization()
        {
            if (NotificationsAllowed)
                ((App)Application.Current).AppData.NotificationViewModel.FirebaseActivationSuccess();
            else
                ((App)Application.Current).AppData.NotificationViewModel.FirebaseActivationFailed(false);
        }

        public void ResetBadge()
        {
            store.WriteInt(BadgeCountKey, 0);
        }

        public void LoadData(out int badgeCount, out ObservableCollection<Notification> notificationItems)
        {
            badgeCount = store.ReadInt(BadgeCountKey);
            string items = store.ReadString(NotificationItemsKey);
            notificationItems = string.IsNullOrEmpty(items) || items == "null"
                ? new ObservableCollection<Notification>()
                : JsonConvert.DeserializeObject<ObservableCollection<Notification>>(items);
        }

        public void SaveData(int badgeCount, ObservableCollection<Notification> notificationItems)
        {
            store.WriteInt(BadgeCountKey, badgeCount);
            store.WriteString(NotificationItemsKey, JsonConvert.SerializeObject(notificationItems));
        }

        public void SendMyOwnTestNotification()
        {
            Deliver("Test", "Test notification");
        }

        /// <summary>
        /// A message received while the app runs in the foreground.
        /// </summary>
        public void Deliver(string title, string message)
        {
            MessagingCenter.Send((object)this, "Notification", new Notification(title, message, true, DateTime.UtcNow.ToString("O")));
        }

        public void NewToken(string token)
        {
            Token = token;
            MessagingCenter.Send((object)this, "TokenRefreshed", token);
        }
    }
}

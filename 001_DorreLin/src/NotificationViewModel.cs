/*
 * Keeps the received notifications, the badge count, the push on/off setting and the token, and
 * raises SystemViewModel's SendToken flag whenever the server should get the token again. Incoming
 * notifications and token refreshes arrive as MessagingCenter messages subscribed in the
 * constructor. The on/off setter starts or stops the Firebase service, while the activation
 * callbacks and RestoreState write the backing field directly, so they report state without
 * starting or stopping the service again. The platform service stores items and badge;
 * StoreSettings holds the flag and token.
 */
using System.Collections.ObjectModel;
using DorreLin.Resources;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// Push notifications: the received list, the badge count and the token the server sends to.
    /// </summary>
    public class NotificationViewModel : ViewModelBase
    {
        private readonly SystemViewModel systemViewModel;

        private int _BadgeCount;
        public int BadgeCount
        {
            get { return _BadgeCount; }
            set { SetProperty(ref _BadgeCount, value, "BadgeCount"); }
        }

        /// <summary>
        /// Replaced wholesale by RestoreState, so holders of the old instance have to fetch it
        /// again.
        /// </summary>
        private ObservableCollection<Notification> _NotificationItems = new ObservableCollection<Notification>();
        public ObservableCollection<Notification> NotificationItems
        {
            get { return _NotificationItems; }
            set { _NotificationItems = value; OnPropertyChanged("NotificationItems"); }
        }

        /// <summary>
        /// The push token while push is on, else empty.
        /// </summary>
        public string Token = "";

        private bool _SubscribeToPushNotifications;
        public bool SubscribeToPushNotifications
        {
            get { return _SubscribeToPushNotifications; }
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same value
                // neither toggles the service nor resends the token.
                if (!SetProperty(ref _SubscribeToPushNotifications, value, "SubscribeToPushNotifications"))
                    return;

                if (value)
                {
                    DependencyService.Get<IFirebase>().ActivateFirebaseService();
                }
                else
                {
                    DependencyService.Get<IFirebase>().DeactivateFirebaseService();
                    Token = "";
                }
                // Either way the server gets the current token, an empty one when off.
                systemViewModel.SendToken = true;
            }
        }

        private bool _NotificationTapped;
        /// <summary>
        /// Set when the app is opened from a notification: the notification page opens.
        /// </summary>
        public bool NotificationTapped
        {
            get { return _NotificationTapped; }
            set
            {
                _NotificationTapped = value;
                if (!value)
                    return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Cleared before the push, so the flag is back to false once the page opens.
                    _NotificationTapped = false;
                    Application.Current.MainPage.Navigation.PushAsync(new NotificationPage());
                });
            }
        }

        public NotificationViewModel(SystemViewModel systemViewModel)
        {
            this.systemViewModel = systemViewModel;

            MessagingCenter.Subscribe<object, string>(this, "TokenRefreshed", (sender, token) =>
            {
                // Refreshed tokens are ignored while push is off, keeping Token empty.
                if (!SubscribeToPushNotifications)
                    return;
                Token = token;
                systemViewModel.SendToken = true;
            });

            MessagingCenter.Subscribe<object, Notification>(this, "Notification", (sender, notification) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Inserted at index 0 on the main thread, so the list stays newest first and
                    // the badge counts each arrival.
                    NotificationItems.Insert(0, notification);
                    BadgeCount++;
                });
            });
        }

        public void CheckAuthorization()
        {
            // Asks the platform to check permission only when push is on.
            if (SubscribeToPushNotifications)
                DependencyService.Get<IFirebase>().CheckAuthorization();
        }

        public void FirebaseActivationSuccess()
        {
            _SubscribeToPushNotifications = true;
            OnPropertyChanged("SubscribeToPushNotifications");
            // Flags the token to be sent once activation reports success.
            systemViewModel.SendToken = true;
        }

        /// <summary>
        /// Turns push off and tells why: no Play services, or notifications not allowed.
        /// </summary>
        public void FirebaseActivationFailed(bool playServicesMissing)
        {
            _SubscribeToPushNotifications = false;
            Token = "";
            OnPropertyChanged("SubscribeToPushNotifications");
            systemViewModel.SendToken = true;

            // The alert is shown on the main thread and not awaited, so this method returns before
            // it is dismissed.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (playServicesMissing)
                    Application.Current.MainPage.DisplayAlert(StringResources.DorreLin_Message_Title_Error, StringResources.DorreLin_Message_GooglePlayError, "OK");
                else
                    Application.Current.MainPage.DisplayAlert(StringResources.DorreLin_Message_NotificationAuthorization_Title, StringResources.DorreLin_Message_NotificationAuthorization_Text, "OK");
            });
        }

        public void RestoreState()
        {
            DependencyService.Get<IFirebase>().LoadData(out int badgeCount, out ObservableCollection<Notification> notificationItems);
            BadgeCount = badgeCount;
            // A null list from the platform becomes an empty collection, so NotificationItems is
            // not null after restoring.
            NotificationItems = notificationItems ?? new ObservableCollection<Notification>();

            _SubscribeToPushNotifications = StoreSettings.GetBool("DorreLin_NotificationViewModel_SubscribeToPushNotifications");
            OnPropertyChanged("SubscribeToPushNotifications");
            // A stored token is used only while push is on; otherwise Token starts empty.
            Token = _SubscribeToPushNotifications ? StoreSettings.GetString("DorreLin_NotificationViewModel_Token") : "";
        }

        public void SaveState()
        {
            DependencyService.Get<IFirebase>().SaveData(BadgeCount, NotificationItems);
            StoreSettings.SetBool("DorreLin_NotificationViewModel_SubscribeToPushNotifications", SubscribeToPushNotifications);
            StoreSettings.SetString("DorreLin_NotificationViewModel_Token", Token);
        }
    }
}

/*
 * Platform contract for push notifications: setup, availability and authorization checks,
 * switching the service on or off, badge reset, and loading or saving the badge count with the
 * notification list.
 */
using System.Collections.ObjectModel;

namespace DorreLin
{
    public interface IFirebase
    {
        void Init();
        bool IsPlayServicesAvailable();
        void ActivateFirebaseService();
        void DeactivateFirebaseService();
        void CheckAuthorization();
        void ResetBadge();
        void LoadData(out int badgeCount, out ObservableCollection<Notification> notificationItems);
        void SaveData(int badgeCount, ObservableCollection<Notification> notificationItems);
        void SendMyOwnTestNotification();
    }
}

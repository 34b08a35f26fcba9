using DorreLin.Client;

namespace DorreLin
{
    /// <summary>
    /// The app's view models, built once by App around its one client; the saved state is
    /// restored when it is built.
    /// </summary>
    public class AppData
    {
        public LoginViewModel LoginViewModel;
        public NotificationViewModel NotificationViewModel;
        public SystemViewModel SystemViewModel;
        public StatusStringLookup StatusStringLookup;

        public AppData(DorreLinClient dorreLinClient)
        {
            StatusStringLookup = new StatusStringLookup();
            SystemViewModel = new SystemViewModel();
            NotificationViewModel = new NotificationViewModel(SystemViewModel);
            LoginViewModel = new LoginViewModel(dorreLinClient, NotificationViewModel, SystemViewModel);

            LoginViewModel.RestoreState();
            NotificationViewModel.RestoreState();
        }

        public void SaveState()
        {
            LoginViewModel.SaveState();
            NotificationViewModel.SaveState();
        }
    }
}

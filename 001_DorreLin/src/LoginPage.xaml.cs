/*
 * Code-behind for the login screen, which wires the shared login, notification and settings view
 * models from the App's AppData to its views. The login model drives connecting, either when the
 * server IP entry is completed or after a server is picked from an action sheet. Taps open the
 * settings, info and notification pages. Messages from MessagingCenter push the system or line
 * page. Layout switches between portrait and landscape by collapsing two outer grid columns.
 */
using System;
using FFImageLoading.Forms;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace DorreLin
{
    public partial class LoginPage : ContentPage
    {
        private LoginViewModel LoginViewModel;

        /// <summary>
        /// Starts false, so a first layout in landscape changes nothing, while a first layout in
        /// portrait collapses the side columns.
        /// </summary>
        private bool isInPortraitMode;

        public LoginPage()
        {
            // Turn off default navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

            // Set this page to iPhoneX safe area
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            InitializeComponent();

            LoginViewModel = ((App)Application.Current).AppData.LoginViewModel;
            BindingContext = LoginViewModel;

            // The notification icon and the settings stack bind to their own view models instead
            // of inheriting the page's login context.
            notificationIcon.BindingContext = ((App)Application.Current).AppData.NotificationViewModel;
            stackInit.BindingContext = LoginViewModel.SettingsViewModel;

            ((CustomEntry)entryServerIP.GetLastEntry()).Completed += OnIPEntryCompleted;

            // Subscribes once, at construction, so these navigation messages are handled for as
            // long as the page object exists.
            HandleReceivedMessages();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            bool needsPortraitModeLayoutChange = false;

            // A square size counts as landscape, because only a strictly smaller width means
            // portrait.
            if (Width < Height) // PORTRAIT
            {
                needsPortraitModeLayoutChange = true;
            }

            // Grid widths are written only on a real orientation change. For example, two portrait
            // layouts in a row write them once.
            if (needsPortraitModeLayoutChange != isInPortraitMode) // Only do this when we are really changing to/from portrait mode
            {
                if (needsPortraitModeLayoutChange)
                {
                    // Columns 0 and 5 act as side margins: zero width in portrait, one star share
                    // each in landscape.
                    grid.ColumnDefinitions.ElementAt(0).Width = new GridLength(0);
                    grid.ColumnDefinitions.ElementAt(5).Width = new GridLength(0);
                }
                else
                {
                    grid.ColumnDefinitions.ElementAt(0).Width = new GridLength(1, GridUnitType.Star);
                    grid.ColumnDefinitions.ElementAt(5).Width = new GridLength(1, GridUnitType.Star);
                }

                isInPortraitMode = needsPortraitModeLayoutChange;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The login screen is always shown with fullscreen mode turned off, whatever the
            // previous page set.
            DependencyService.Get<IFullscreen>().DeactivateFullscreen();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void OnIPEntryCompleted(object sender, EventArgs args)
        {
            // Pressing return on the final segment of the server IP entry starts a connection.
            LoginViewModel.ExecuteConnect();
        }

        private void OnSettingsTapped(object sender, EventArgs args)
        {
            Navigation.PushAsync(new SettingsPage());
        }

        private void OnInfoTapped(object sender, EventArgs args)
        {
            Navigation.PushAsync(new InfoPage());
        }

        private void OnNotificationTapped(object sender, EventArgs args)
        {
            Navigation.PushAsync(new NotificationPage());
        }

        private async void OnServerTapped(object sender, EventArgs args)
        {
            // With no registered servers, an alert is shown without awaiting it, and no picker
            // opens.
            if (LoginViewModel.RegisteredServers.Count == 0)
            {
                // No servers registered
                DisplayAlert(DorreLin.Resources.StringResources.DorreLin_ServerPicker_Title, DorreLin.Resources.StringResources.DorreLin_ServerPicker_NoServers, "OK");
                return;
            }

            // The sheet returns the chosen ServerString, the cancel text, or null if it is
            // dismissed.
            string result = await DisplayActionSheet(DorreLin.Resources.StringResources.DorreLin_ServerPicker_Title, DorreLin.Resources.StringResources.DorreLin_Button_Cancel, null, LoginViewModel.RegisteredServers.Select(server => server.ServerString).ToArray());

            // Doing nothing when Cancel was pressed
            if (result == null || result == DorreLin.Resources.StringResources.DorreLin_Button_Cancel)
            {
                return;
            }

            LoginViewModel.SelectServer(result);
        }

        private void HandleReceivedMessages()
        {
            MessagingCenter.Subscribe<Object>(this, "DisplaySystemPage", (sender) => {
                // Messages may arrive off the UI thread, so navigation is marshalled to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Activate the new page
                    Navigation.PushAsync(new SystemPage());
                });
            });

            MessagingCenter.Subscribe<Object>(this, "DisplayLinePage", (sender) => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Activate the new page
                    Navigation.PushAsync(new LinePage());
                });
            });
        }
    }
}

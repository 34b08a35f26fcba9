/*
 * Sets up the Xamarin.Forms application and ties its lifecycle to one shared DorreLinClient. The
 * constructor applies the device culture, sets the Android soft-input mode, creates the client and
 * the AppData built on it, and shows LoginPage inside a NavigationPage. OnStart runs the login
 * view model's short connect. OnResume restores state and then raises OnResumeHandler, which
 * either reconnects through the login view model or, on SystemPage or LinePage, reinitializes the
 * client and restarts polling. OnSleep raises OnSleepHandler, saves state and pauses the client.
 */
using System;

using Xamarin.Forms;

using DorreLin.Client;
using FFImageLoading.Cache;

namespace DorreLin
{
    public partial class App : Application
    {
        public AppData AppData;
        public DorreLinClient DorreLinClient;
        public IHelpers HelpersInterface;
        public EventHandler OnResumeHandler;        
        public EventHandler OnSleepHandler;

        public App()
        {
            InitializeComponent();

            //global settings of FFImageLoading.Extended
            FFImageLoading.Forms.CachedImage.FixedOnMeasureBehavior = true;

            //init Localize
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                // The culture is read once here and applied both to the string resources and to
                // the platform locale; other platforms keep the default resource culture.
                System.Globalization.CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                DorreLin.Resources.StringResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);             
            }
                                                
            //global settings of Application Window
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust
            (
                Current.On<Xamarin.Forms.PlatformConfiguration.Android>(),
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan
            );

            //init main client
            DorreLinClient = new DorreLinClient();
            // AppData gets the same client instance, so the view models and the methods below act
            // on one shared connection.
            AppData = new AppData(DorreLinClient);            
                        
            // The colour keys are read from resources loaded by InitializeComponent; the cast
            // throws if a key is missing.
            MainPage = new NavigationPage(new LoginPage())
            {
                BarBackgroundColor = (Color)Application.Current.Resources["secondaryAccentColor"],
                BarTextColor = (Color)Application.Current.Resources["lightPrimaryText"]
            };            

            //logging
            HelpersInterface = DependencyService.Get<IHelpers>();            
            HelpersInterface.Logging_WriteLine("APP_INIT", "---------------");
            // This reads settings through AppData, so it must stay after AppData is created.
            HelpersInterface.Logging_WriteLine("INFO", "Client ID:" + AppData.LoginViewModel.SettingsViewModel.AppIDString + "; Client Name: " + AppData.LoginViewModel.SettingsViewModel.AppName);

            // OnResume raises this handler only after the view models have restored their state.
            OnResumeHandler += Handle_OnResumeHandler;
        }
                    
        async void Handle_OnResumeHandler(object sender, EventArgs e)
        {
            // A stack of one means only the root LoginPage is showing, so the login short connect
            // runs instead of a reconnect.
            if (MainPage.Navigation.NavigationStack.Count == 1)
            {
                await AppData.LoginViewModel.InitShortConnect();
            }            
            else
            {
                // Only the top page is checked; on any other page the connection stays paused
                // after resume.
                var AppNavigationStack = ((App)App.Current).MainPage.Navigation.NavigationStack;

                // Reconnect HTTP, if we are on one of these pages.
                if (AppNavigationStack[AppNavigationStack.Count - 1] is SystemPage || AppNavigationStack[AppNavigationStack.Count - 1] is LinePage)
                {
                    ReconnectClientConnection();
                }
            } 
        }

        protected override async void OnStart()
        {
            AppData.NotificationViewModel.CheckAuthorization();

            await AppData.LoginViewModel.InitShortConnect();            
        }

        protected override void OnSleep()
        {
            // Handlers run before the state is saved and before the connection is paused.
            OnSleepHandler?.Invoke(null, new EventArgs());

            AppData.SaveState();

            PauseClientConnection(); // stop HTTPRequest                      
        }

        protected override void OnResume()
        {
            AppData.LoginViewModel.RestoreState();
            AppData.NotificationViewModel.RestoreState();
            OnResumeHandler?.Invoke(null, new EventArgs());
        }
                
        public void StartHTTPRequest()
        {
            // Polling is started only when the client is not already running.
            if (!DorreLinClient.GetIsRunning())
            {
                DorreLinClient.DoDataPolling();
            }
        }

        public void StopHTTPRequest()
        {
            if (DorreLinClient.GetIsRunning())
            {
                DorreLinClient.StopDataPolling ();
            }
        }

        /// <summary>
        /// As async void, callers such as OnSleep continue as soon as the first await is reached,
        /// without waiting for the connections to close.
        /// </summary>
        public async void PauseClientConnection()
        {
            HelpersInterface.Logging_WriteLine("DEBUG", "PauseClientConnection: StopDataPolling + CloseConnectionAll");

            if (DorreLinClient.GetIsRunning())
            {
                DorreLinClient.StopDataPolling();
            }

            // The loop checks every 5 ms until the client reports it has stopped, so
            // CloseConnectionAll runs only after polling ends. If the client never stops, this
            // loop never ends.
            while (DorreLinClient.GetIsRunning())
            {
                await System.Threading.Tasks.Task.Delay(5);
            }
                        
            await DorreLinClient.CloseConnectionAll();
        }

        public async void ReconnectClientConnection()
        {
            // Reinitialization completes before polling starts again.
            await DorreLinClient.ReInitAll();
            StartHTTPRequest();
        }

        public async void CloseClientConnection()
        {
            HelpersInterface.Logging_WriteLine("DEBUG", "CloseClientConnection: StopDataPolling + CloseConnectionAll");

            if (DorreLinClient.GetIsRunning())
            {
                DorreLinClient.StopDataPolling();
            }

            while (DorreLinClient.GetIsRunning())
            {
                await System.Threading.Tasks.Task.Delay(5);
            }

            await DorreLinClient.CloseConnectionAll();

            // Unlike PauseClientConnection, this also empties the line list held by
            // SystemViewModel.
            AppData.SystemViewModel.Lines.Clear();            
        }

        public bool GetIsClientRunning()
        {
            return DorreLinClient.GetIsRunning();
        }
    }
}

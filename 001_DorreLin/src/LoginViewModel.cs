/*
 * Holds the server address being edited, connects through the client and remembers the servers it
 * has connected to. The connect command and the automatic start-up connect both run Connect, which
 * marks the model busy and awaits the client. On success it starts the HTTP requests and asks for
 * the line page when the system has one line, else the system page. Address fields, the
 * auto-connect flag and the server list, as JSON, are written to and read from StoreSettings, with
 * the settings model saved and restored alongside.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorreLin.Client;
using DorreLin.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// A server the app has connected to; ServerString is what the server list shows.
    /// </summary>
    public class RegisteredServer
    {
        public string SystemName { get; set; }
        public string ServerIP { get; set; }
        public string Port { get; set; }
        public string ServerDNS { get; set; }
        public bool UseDNS { get; set; }

        /// <summary>
        /// Left out of the stored JSON because it is built from the other fields, e.g. Hall
        /// (host:4000), showing the DNS name when UseDNS is set, else the IP.
        /// </summary>
        [JsonIgnore]
        public string ServerString
        {
            get { return string.Format("{0} ({1}:{2})", SystemName, UseDNS ? ServerDNS : ServerIP, Port); }
        }
    }

    public class LoginViewModel : ViewModelBase
    {
        private readonly DorreLinClient dorreLinClient;
        private readonly NotificationViewModel notificationViewModel;
        private readonly SystemViewModel systemViewModel;

        public SettingsViewModel SettingsViewModel { get; } = new SettingsViewModel();

        private string _ServerIP = "";
        public string ServerIP
        {
            get { return _ServerIP; }
            set { SetProperty(ref _ServerIP, value, "ServerIP"); }
        }

        private string _Port = "";
        public string Port
        {
            get { return _Port; }
            set { SetProperty(ref _Port, value, "Port"); }
        }

        private string _ServerDNS = "";
        public string ServerDNS
        {
            get { return _ServerDNS; }
            set { SetProperty(ref _ServerDNS, value, "ServerDNS"); }
        }

        /// <summary>
        /// Picks whether ServerDNS or ServerIP is the address in use; both are kept and stored
        /// either way.
        /// </summary>
        private bool _UseDNS;
        public bool UseDNS
        {
            get { return _UseDNS; }
            set { SetProperty(ref _UseDNS, value, "UseDNS"); }
        }

        /// <summary>
        /// Given by the server on register; 1 may acknowledge alarms.
        /// </summary>
        public byte Userlevel;

        private bool _Busy;
        public bool Busy
        {
            get { return _Busy; }
            set { SetProperty(ref _Busy, value, "Busy"); }
        }

        /// <summary>
        /// Set by a successful connect and cleared by Disconnect: only then does the app connect
        /// by itself on start and resume.
        /// </summary>
        public bool AutoInitConnection;
        /// <summary>
        /// Result of the last InitShortConnect; false when that call skipped connecting.
        /// </summary>
        public bool AutoInitConnectionSuccess;

        public ObservableCollection<RegisteredServer> RegisteredServers { get; private set; } = new ObservableCollection<RegisteredServer>();

        public ICommand ConnectCommand { get; private set; }

        public LoginViewModel(DorreLinClient dorreLinClient, NotificationViewModel notificationViewModel, SystemViewModel systemViewModel)
        {
            this.dorreLinClient = dorreLinClient;
            this.notificationViewModel = notificationViewModel;
            this.systemViewModel = systemViewModel;

            ConnectCommand = new Command(ExecuteConnect);
        }

        public async void ExecuteConnect()
        {
            // Connect sets Busy before its first await, so a second tap during a connect returns
            // here.
            if (Busy)
                return;

            SuccessInfo result = await Connect(false);
            if (!result.success)
            {
                // The alert puts the client's failure info on a new line under the general init
                // error.
                await Application.Current.MainPage.DisplayAlert(StringResources.DorreLinClient_Error_Title,
                    StringResources.DorreLinClient_Error_Init + "\n" + result.info, "OK");
            }
        }

        /// <summary>
        /// Connects to the last server by itself when an earlier connect succeeded and no
        /// first-run setup is due.
        /// </summary>
        public async Task InitShortConnect()
        {
            // Cleared first so a skipped attempt also reads as unsuccessful.
            AutoInitConnectionSuccess = false;
            if (!AutoInitConnection || SettingsViewModel.InitDue || Busy)
                return;

            // True passes the short-timeout mode to the client's InitConnection.
            SuccessInfo result = await Connect(true);
            AutoInitConnectionSuccess = result.success;
        }

        async Task<SuccessInfo> Connect(bool withShortTimeout)
        {
            Busy = true;
            SuccessInfo result = await dorreLinClient.InitConnection(this, notificationViewModel, systemViewModel, withShortTimeout);
            // Cleared once the client returns, whether or not it succeeded.
            Busy = false;

            if (result.success)
            {
                ((App)Application.Current).StartHTTPRequest();
                // Line count decides the next page: exactly one line goes straight to the line
                // page, and any other count goes to the system page.
                MessagingCenter.Send<object>(this, systemViewModel.Lines.Count == 1 ? "DisplayLinePage" : "DisplaySystemPage");
            }
            return result;
        }

        /// <summary>
        /// Adds the server just connected to the list, or updates its entry.
        /// </summary>
        public void SaveCurrentServerData(string systemName)
        {
            // Runs on the main thread, so the collection is changed only there.
            Device.BeginInvokeOnMainThread(() =>
            {
                // A saved entry matches on IP, port and DNS mode, with the DNS name compared only
                // in DNS mode; e.g. an IP-mode entry with the same IP and port is updated even if
                // its stored DNS name differs.
                RegisteredServer server = RegisteredServers.FirstOrDefault(s => s.ServerIP == ServerIP && s.Port == Port && s.UseDNS == UseDNS && (!UseDNS || s.ServerDNS == ServerDNS));
                if (server == null)
                {
                    server = new RegisteredServer();
                    RegisteredServers.Add(server);
                }
                server.SystemName = systemName;
                server.ServerIP = ServerIP;
                server.Port = Port;
                server.ServerDNS = ServerDNS;
                server.UseDNS = UseDNS;
                // Stored at once under the key SaveState uses, so the list persists even without a
                // later SaveState.
                StoreSettings.SetString("DorreLin_LoginViewModel_RegisteredServers", JsonConvert.SerializeObject(RegisteredServers));
            });
        }

        /// <summary>
        /// Fills the address fields from the saved server with that ServerString.
        /// </summary>
        public void SelectServer(string serverString)
        {
            // The first entry with that display string wins; no match leaves the fields as they
            // are.
            RegisteredServer server = RegisteredServers.FirstOrDefault(s => s.ServerString == serverString);
            if (server == null)
                return;
            // All four fields are copied, so the unused one of IP and DNS also follows the chosen
            // server.
            UseDNS = server.UseDNS;
            ServerIP = server.ServerIP;
            ServerDNS = server.ServerDNS;
            Port = server.Port;
        }

        public void SaveState()
        {
            StoreSettings.SetString("DorreLin_LoginViewModel_ServerIP", ServerIP);
            StoreSettings.SetString("DorreLin_LoginViewModel_Port", Port);
            StoreSettings.SetString("DorreLin_LoginViewModel_ServerDNS", ServerDNS);
            StoreSettings.SetBool("DorreLin_LoginViewModel_UseDNS", UseDNS);
            StoreSettings.SetBool("DorreLin_LoginViewModel_AutoInitConnection", AutoInitConnection);
            StoreSettings.SetString("DorreLin_LoginViewModel_RegisteredServers", JsonConvert.SerializeObject(RegisteredServers));

            SettingsViewModel.SaveState();
        }

        public void RestoreState()
        {
            ServerIP = StoreSettings.GetString("DorreLin_LoginViewModel_ServerIP");
            Port = StoreSettings.GetString("DorreLin_LoginViewModel_Port");
            ServerDNS = StoreSettings.GetString("DorreLin_LoginViewModel_ServerDNS");
            UseDNS = StoreSettings.GetBool("DorreLin_LoginViewModel_UseDNS");
            AutoInitConnection = StoreSettings.GetBool("DorreLin_LoginViewModel_AutoInitConnection");

            string servers = StoreSettings.GetString("DorreLin_LoginViewModel_RegisteredServers");
            // Cleared before loading so that restoring twice doesn't duplicate entries; a missing
            // or empty stored string leaves the list empty.
            RegisteredServers.Clear();
            if (!string.IsNullOrEmpty(servers))
            {
                foreach (RegisteredServer server in JsonConvert.DeserializeObject<RegisteredServer[]>(servers))
                    RegisteredServers.Add(server);
            }

            SettingsViewModel.RestoreState();
        }
    }
}

/*
 * Connects the app to a server through one command socket plus one socket per enabled line, then
 * keeps that connection alive. InitConnection must run first: it registers the app with command
 * 208, reads user level and server name, fetches the interface table with command 100 and opens
 * the lines. DoDataPolling then starts every line and runs RefreshData on a timer. When a cycle
 * fails, it either retries with backoff or calls ReInit until the app socket is back. All commands
 * share ReceiveBuffer and read their payload after an eight-byte header.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DorreLin.Resources;
using Xamarin.Forms;

namespace DorreLin.Client
{
    /// <summary>
    /// Client for the detection server: one app-level socket handles login, the site map and token
    /// updates, and one DorreLinClientSocket is kept per enabled line.
    /// </summary>
    public class DorreLinClient
    {
        //--------------------------------------------------
        //Unterfunktionen
        //--------------------------------------------------
        private readonly byte[] sendBufferByte = new byte[1];
        /// <summary>
        /// Map request body: byte 0 holds the compression rate set in InitConnection, and byte 1
        /// holds the one-based map number written before each request.
        /// </summary>
        private readonly byte[] sendBufferMap = new byte[2];
        /// <summary>
        /// Size of the header in front of every reply payload: one ulong, 8 bytes. Payloads are
        /// parsed and copied starting at this offset.
        /// </summary>
        private readonly int overhead = 1 * sizeof(ulong);
        /// <summary>
        /// Reply buffer shared by every command on the app socket. It is passed by ref, so
        /// SendCmdToServer can replace it. Each reply overwrites the previous one, so a payload
        /// must be parsed before the next command is sent.
        /// </summary>
        private byte[] ReceiveBuffer;
        private IDorreLinSocket clientSocketInterfaceApp;
        /// <summary>
        /// Holds numLines slots, indexed by a line's position among the enabled interfaces. It is
        /// null until InitConnection reaches the interface step.
        /// </summary>
        private DorreLinClientSocket[] clientSocketLines;
        /// <summary>
        /// Created fresh by each DoDataPolling run. Cancelling it ends both RefreshData and the
        /// reconnect loop.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Milliseconds between RefreshData cycles. It is 500 until InitConnection replaces it with
        /// 1000 / Bildfrequenz.
        /// </summary>
        private long UpdateInterval = 500;
        /// <summary>
        /// True once at least one line connected in InitConnection or a ReInit succeeded. Every
        /// failure or close clears it.
        /// </summary>
        private bool InitCompleted;

        /// <summary>
        /// Set while this object's own polling loop runs, and cleared when that loop is cancelled.
        /// </summary>
        private bool IsRunning;

        /// <summary>
        /// Returns true if this client's loop or any line's loop is running. It returns false while
        /// the line array does not exist, even if IsRunning is set.
        /// </summary>
        public bool GetIsRunning()
        {
            bool result = IsRunning;
            if (clientSocketLines == null)
                return false;

            for (int count = 0; count < clientSocketLines.Length; count++)
                result = result || clientSocketLines[count].IsRunning;

            return result;
        }

        /// <summary>
        /// Measures the time since the last refresh. It is restarted after a successful init or
        /// reinit and at the start of each cycle, so the first cycle waits one full interval.
        /// </summary>
        private Stopwatch TimeSinceUpdate;
        /// <summary>
        /// These settings objects are captured by InitConnection and reused by ReInit and
        /// RefreshData, so those methods need InitConnection to have run first.
        /// </summary>
        private SettingsViewModel initSettings;
        private LoginViewModel loginSettings;
        private NotificationViewModel notificationSettings;
        private SystemViewModel systemSettings;
        private TDIAS_FDSSCL_APP_INTERFACES appInterfaces;
        private ReceivedInfo receivedInfo;
        private SystemData systemData;
        private IHelpers HelpersInterface;

        //--------------------------------------------------
        //Externe Schnittstelle Client allgemein
        //--------------------------------------------------
        public DorreLinClient()
        {
            //Interfaces holen
            clientSocketInterfaceApp = DependencyService.Get<IDorreLinSocket>(DependencyFetchTarget.NewInstance);

            //Stopwatch
            TimeSinceUpdate = new Stopwatch();

            // Resolved in the constructor because every method logs through it.
            HelpersInterface = DependencyService.Get<IHelpers>();
        }

        public bool CheckConnection(LoginViewModel loginViewModel)
        {
            // Checks only the stored ServerIP; neither the DNS name nor the port is used.
            return clientSocketInterfaceApp.IsServerReachable(loginViewModel.ServerIP);
        }

        //--------------------------------------------------
        public async Task<SuccessInfo> InitConnection(LoginViewModel loginViewModel, NotificationViewModel notificationViewModel, SystemViewModel systemViewModel, bool withShortTimeout = false)
        {
            // Runs the whole handshake on a thread pool thread. A failure inside the try closes
            // the app socket and is returned as success false with the message; nothing is
            // rethrown to the caller.
            return await Task.Run(async () =>
            {
                HelpersInterface.Logging_WriteLine("CLIENT", "Init connection");

                // Cleared up front so that a failed run cannot keep the flag from an earlier
                // connection.
                InitCompleted = false;

                loginSettings = loginViewModel;
                initSettings = loginViewModel.SettingsViewModel;
                notificationSettings = notificationViewModel;
                systemSettings = systemViewModel;

                // Integer division: a Bildfrequenz of 4 gives 250 ms, and 3 gives 333 ms.
                UpdateInterval = 1000 / initSettings.Bildfrequenz;
                sendBufferMap[0] = initSettings.CompressionRateMap;

                var result = new SuccessInfo();

                int port_int;
                // A non-numeric port returns early, before any socket is touched.
                if (!int.TryParse(loginViewModel.Port, out port_int))
                {
                    result.success = false;
                    result.info = "Invalid port number.";
                    return result;
                }

                try
                {
                    if (!loginViewModel.UseDNS)
                    {
                        result = clientSocketInterfaceApp.InitClient(loginViewModel.ServerIP, port_int, withShortTimeout);
                    }
                    else
                    {
                        string resultServerIP = "";
                        // The DNS path writes the resolved address back into ServerIP. ReInit
                        // later connects to that address directly.
                        result = clientSocketInterfaceApp.InitClientDNS(loginViewModel.ServerDNS, ref resultServerIP, port_int, withShortTimeout);
                        loginViewModel.ServerIP = resultServerIP;
                    }
                    // A failed connect becomes an exception, so the catch closes the socket and
                    // builds the result.
                    if (!result.success)
                        throw new Exception(result.info);
                    HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketInterfaceApp connected to {0}:{1}", loginViewModel.ServerIP, port_int));

                    byte[] buffer;
                    bool isIOS = Device.RuntimePlatform == Device.iOS;
                    // The device token is sent only while push notifications are subscribed;
                    // otherwise the string is empty.
                    string userToken = notificationSettings.SubscribeToPushNotifications ? notificationSettings.Token : "";
                    var dataClient = new TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT(initSettings.AppName, initSettings.AppID, userToken, isIOS);
                    if (!dataClient.GetData(out buffer))
                        throw new Exception("Client name too long!");

                    // Registers the app with command 208. On success the server answers with code
                    // 208. Code -10 is reported as unsupported, -15 as access denied, and any
                    // other code as an error.
                    var receivedInfo = clientSocketInterfaceApp.SendCmdToServer(208u, buffer, ref ReceiveBuffer);
                    if (!receivedInfo.success)
                        throw new Exception(receivedInfo.info);

                    if (receivedInfo.codeReceive == -10)
                        throw new Exception("Not supported by PYROSOFT FDS Server.");
                    else if (receivedInfo.codeReceive == -15)
                        throw new Exception("Access denied by PYROSOFT FDS Server.");
                    else if (receivedInfo.codeReceive != 208)
                        throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT = {0}", receivedInfo.codeReceive));
                    else if (receivedInfo.usedBufSizeReceive < overhead)
                        throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_APP_DORRELIN_USER");

                    var dataClientRet = new TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT_RET();
                    // Reads the user level and the server name from the payload that follows the
                    // header.
                    dataClientRet.SetData(ReceiveBuffer, overhead);

                    loginSettings.Userlevel = dataClientRet.GetUserLevel();

                    systemSettings.SystemName = dataClientRet.GetServerName();
                    loginSettings.SaveCurrentServerData(systemSettings.SystemName);

                    int numLines = 0;
                    // Lines is rebuilt from empty so that its indexes match clientSocketLines.
                    systemSettings.Lines.Clear();

                    // Command 100, sent with no body, fetches the interface table that gives the
                    // line count and which interfaces are enabled.
                    receivedInfo = clientSocketInterfaceApp.SendCmdToServer(100u, null, ref ReceiveBuffer);
                    if (!receivedInfo.success)
                        throw new Exception(receivedInfo.info);
                    else if (receivedInfo.codeReceive != 100)
                        throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_APP_INTERFACES = {0}", receivedInfo.codeReceive));
                    else if (receivedInfo.usedBufSizeReceive <= overhead)
                        throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_APP_INTERFACES");

                    appInterfaces = new TDIAS_FDSSCL_APP_INTERFACES();
                    appInterfaces.SetData(ReceiveBuffer, overhead);

                    numLines = appInterfaces.GetNumLines();

                    HelpersInterface.Logging_WriteLine("DEBUG", "Num Lines = " + numLines.ToString());

                    clientSocketLines = new DorreLinClientSocket[numLines];

                    // offset counts the disabled interfaces skipped so far. count + offset is the
                    // interface index, while count is the position in clientSocketLines and Lines.
                    int offset = 0;
                    for (int count = 0; count < numLines;)
                    {
                        if (!appInterfaces.GetIsEnabled(count + offset))
                        {
                            offset++;
                            continue;
                        }

                        systemSettings.AddLine(new LineViewModel());

                        clientSocketLines[count] = new DorreLinClientSocket();

                        HelpersInterface.Logging_WriteLine("DEBUG", "New Line Nr " + count.ToString());

                        result = await clientSocketLines[count].InitConnection(count, port_int + count + offset + 1, loginViewModel, systemViewModel);
                        HelpersInterface.Logging_WriteLine("DEBUG", "Init ENDE Line Nr " + count.ToString());

                        // A failed line stays in the array and in Lines. It is marked disconnected
                        // and named with its one-based interface number, and the loop moves on to
                        // the next line.
                        if (!result.success)
                        {
                            HelpersInterface.Logging_WriteLine("DEBUG", "Init FAILED Line Nr " + count.ToString());
                            systemSettings.Lines[count].Connected = false;
                            systemSettings.Lines[count].LineConfig.LineName = string.Format(StringResources.DorreLin_Label_LineNumber, (count + offset + 1));
                            count++;
                        }
                        else
                        {
                            systemSettings.Lines[count].Connected = true;
                            // One connected line is enough for the whole init to succeed.
                            InitCompleted = true;
                            HelpersInterface.Logging_WriteLine("DEBUG", "Init SUCCESS Line Nr " + count.ToString());
                            count++;
                        }
                    }

                    if (InitCompleted)
                    {
                        // Restarting the stopwatch here makes the first refresh wait one full
                        // UpdateInterval.
                        TimeSinceUpdate.Restart();
                        HelpersInterface.Logging_WriteLine("CLIENT", "Init completed");
                        loginSettings.AutoInitConnection = true;
                        result.success = true;
                        result.info = "";
                        return result;
                    }
                    else
                        throw new Exception("Failed to connect lines.");
                }
                catch (Exception ex)
                {
                    HelpersInterface.Logging_WriteLine("DEBUG", "Application Init failed -> Close Connection");
                    // Only the app socket is closed here; line sockets that were already opened
                    // stay in clientSocketLines.
                    await CloseConnection();
                    InitCompleted = false;
                    HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Init failed - " + ex.Message);
                    result.success = false;
                    result.info = ex.Message;

                    // The inner message is appended so that info carries both causes.
                    if (ex.InnerException != null)
                    {
                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Init failed - Inner Exception: " + ex.InnerException.Message);
                        result.info = result.info + " - " + ex.InnerException.Message;
                    }
                    return result;
                }
            });
        }

        //--------------------------------------------------
        public Task<SuccessInfo> ReInit()
        {
            // Reconnects only the app socket and repeats the 208 registration, using settings
            // stored by InitConnection. It neither fetches the interface table again nor touches
            // the lines.
            return Task.Run(() =>
            {
                var result = new SuccessInfo();

                try
                {
                    HelpersInterface.Logging_WriteLine("CLIENT", "ReInit connection");

                    // Port is parsed again here; a value that does not parse gives port 0.
                    int.TryParse(loginSettings.Port, out int port_int);
                    result = clientSocketInterfaceApp.InitClient(loginSettings.ServerIP, port_int, false);
                    if (!result.success)
                    {
                        // A failed connect returns the socket's own result without throwing.
                        InitCompleted = false;
                        return result;
                    }
                    HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketInterfaceApp connected to {0}:{1}", loginSettings.ServerIP, port_int));

                    byte[] buffer;
                    bool isIOS = Device.RuntimePlatform == Device.iOS;
                    string userToken = notificationSettings.SubscribeToPushNotifications ? notificationSettings.Token : "";
                    var dataClient = new TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT(initSettings.AppName, initSettings.AppID, userToken, isIOS);
                    dataClient.GetData(out buffer);
                    var receivedInfo = clientSocketInterfaceApp.SendCmdToServer(208u, buffer, ref ReceiveBuffer);
                    if (!receivedInfo.success)
                        throw new Exception(receivedInfo.info);

                    // Unlike InitConnection, codes -10 and -15 get no messages of their own here
                    // and fall into the generic code message.
                    if (receivedInfo.codeReceive != 208)
                        throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT = {0}", receivedInfo.codeReceive));
                    else if (receivedInfo.usedBufSizeReceive < overhead)
                        throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_APP_DORRELIN_USER");

                    TimeSinceUpdate.Restart();

                    InitCompleted = true;
                    HelpersInterface.Logging_WriteLine("CLIENT", "ReInit completed");
                    result.success = true;
                    result.info = "";
                }
                catch (Exception ex)
                {
                    InitCompleted = false;
                    HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "ReInit failed - " + ex.Message);
                    result.success = false;
                    result.info = ex.Message;

                    if (ex.InnerException != null)
                    {
                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "ReInit failed - Inner Exception: " + ex.InnerException.Message);
                        result.info = result.info + " - " + ex.InnerException.Message;
                    }
                }

                return result;
            });
        }

        public async Task ReInitAll()
        {
            // The app socket is reinitialized first, then each line in array order, each awaited
            // before the next.
            await ReInit();

            foreach (DorreLinClientSocket dorreLinClient in clientSocketLines)
            {
                await dorreLinClient.ReInit();
            }
        }

        //--------------------------------------------------
        public async void DoDataPolling()
        {
            //Encapsulate the long running task in Task.run - so the UI Thread will not be blocked
            await Task.Run(async () =>
            {
                // The method is async void, so callers cannot await this loop. Its state is
                // visible only through IsRunning and ConnectionState.
                HelpersInterface.Logging_WriteLine("CLIENT", "Starting data polling");

                // Line polling starts before the cancellation source exists. The lines are stopped
                // separately, in StopDataPolling.
                foreach (DorreLinClientSocket dorreLinClient in clientSocketLines)
                {
                    dorreLinClient.DoDataPolling();
                }

                CancellationTokenSource = new CancellationTokenSource();
                IsRunning = true;
                systemSettings.ConnectionState = ErrorState.OK;
                // This backoff paces retries while the app socket is still connected. It is reset
                // after a successful ReInit.
                var backoff = new ExponentialBackoff(5, 200, 1000, 10000);

                do
                {
                    try
                    {
                        // RefreshData loops forever, so it ends only by throwing. Cancellation
                        // stops this loop, and any other exception falls through to the recovery
                        // step below.
                        await RefreshData(CancellationTokenSource.Token);
                        return;
                    }
                    catch (OperationCanceledException)
                    {
                        IsRunning = false;
                        CancellationTokenSource.Dispose();
                        return;
                    }
                    catch (Exception ex)
                    {
                        systemSettings.ConnectionState = ErrorState.Error;
                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Data Polling - " + ex.Message);
                        if (ex.InnerException != null)
                            HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Data Polling - Inner Exception: " + ex.InnerException.Message);
                    }

                    try
                    {
                        // If the socket is still connected, the failure is treated as passing: the
                        // loop waits with backoff and runs RefreshData again. If the connection is
                        // lost, an exception sends control to the reconnect branch.
                        if (!clientSocketInterfaceApp.IsConnected())
                            throw new Exception("Server not connected");

                        await backoff.Delay();
                        continue;
                    }
                    catch (Exception ex)
                    {
                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Data Polling ReConnect - " + ex.Message);

                        if (clientSocketInterfaceApp.IsConnected())
                        {
                            HelpersInterface.Logging_WriteLine("DEBUG", "Application Data Polling ReConnect failed -> Close Connection");
                            await CloseConnection();
                        }

                        // The flag is cleared before reconnecting so it stays false until a ReInit
                        // succeeds.
                        InitCompleted = false;
                        try
                        {
                            // Calls ReInit once a second until it succeeds. Cancellation is
                            // checked before each try, so StopDataPolling also ends these retries.
                            while (true)
                            {
                                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                                var result = await ReInit();
                                if (result.success)
                                {
                                    backoff.Reset();
                                    // After a success, the outer loop restarts RefreshData with a
                                    // fresh backoff.
                                    break;
                                }

                                await Task.Delay(1000);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            IsRunning = false;
                            CancellationTokenSource.Dispose();
                            return;
                        }
                        catch (Exception)
                        {
                            // Any other failure here ends polling and leaves IsRunning unchanged.
                            return;
                        }
                    }
                } while (true);
            });
        }

        //--------------------------------------------------
        public void StopDataPolling()
        {
            HelpersInterface.Logging_WriteLine("CLIENT", "Stop data polling");

            try
            {
                // The source is null before the first DoDataPolling run. Cancel is wrapped because
                // a loop that was cancelled has already disposed the source, and Cancel on a
                // disposed source throws.
                if (CancellationTokenSource != null)
                    CancellationTokenSource.Cancel();
            }
            catch (Exception)
            {
                HelpersInterface.Logging_WriteLine("CLIENT", "Stop data polling failed");
            }

            // Every line is stopped even when cancelling the app loop failed.
            foreach (DorreLinClientSocket dorreLinClient in clientSocketLines)
            {
                dorreLinClient.StopDataPolling();
            }
        }

        //--------------------------------------------------
        private Task RefreshData(CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                while (true)
                {
                    // Waits in 10 ms steps until UpdateInterval has passed, so a cancellation is
                    // seen within about 10 ms.
                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (TimeSinceUpdate.ElapsedMilliseconds >= UpdateInterval)
                            break;
                        await Task.Delay(10);
                    }

                    TimeSinceUpdate.Restart();

                    // A new SystemData is created each cycle. When no map is requested, the
                    // published object has no map set.
                    systemData = new SystemData();

                    //Herunterladen der ggfs ausgewählten Map
                    if (systemSettings.RefreshMapImage)
                    {
                        // Map numbers are sent one-based: CurrentMap 0 goes out as 1.
                        sendBufferMap[1] = (byte)(systemSettings.CurrentMap + 1);
                        receivedInfo = clientSocketInterfaceApp.SendCmdToServer(206u, sendBufferMap, ref ReceiveBuffer);
                        if (!receivedInfo.success)
                            throw new Exception(receivedInfo.info);
                        else if (receivedInfo.codeReceive != 206)
                        {
                            // Code -13 marks the map as unavailable and the cycle continues; any
                            // other code aborts the cycle.
                            if (receivedInfo.codeReceive == -13)
                            {
                                systemData.MapDataValid = false;
                            }
                            else
                                throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_APP_MAPX = {0}", receivedInfo.codeReceive));
                        }
                        else if (receivedInfo.usedBufSizeReceive <= overhead)
                            throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_APP_MAPX");
                        else
                        {
                            // The map is the payload after the header: a 1008-byte reply gives a
                            // 1000-byte map.
                            systemData.MapBuffer = new byte[receivedInfo.usedBufSizeReceive - overhead];
                            Buffer.BlockCopy(ReceiveBuffer, overhead, systemData.MapBuffer, 0, (int)(receivedInfo.usedBufSizeReceive - overhead));
                            systemData.MapDataValid = true;
                        }
                    }

                    // Publishing sets OK on every cycle, which clears the Error state that
                    // DoDataPolling set after a failure.
                    systemSettings.SystemData = systemData;
                    systemSettings.ConnectionState = ErrorState.OK;

                    cancellationToken.ThrowIfCancellationRequested();

                    //Token an den Server senden
                    if (systemSettings.SendToken)
                    {
                        byte[] buffer;
                        bool isIOS = Device.RuntimePlatform == Device.iOS;
                        // As at the register, an empty token while push is off.
                        string userToken = notificationSettings.SubscribeToPushNotifications ? notificationSettings.Token : "";
                        var dataClient = new TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT(initSettings.AppName, initSettings.AppID, userToken, isIOS);
                        dataClient.GetData(out buffer);
                        // The registration command 208 is sent again to pass the current token to
                        // the server.
                        var tokenInfo = clientSocketInterfaceApp.SendCmdToServer(208u, buffer, ref ReceiveBuffer);
                        if (!tokenInfo.success)
                            throw new Exception(tokenInfo.info);
                        else if (tokenInfo.usedBufSizeReceive < overhead)
                            throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_APP_DORRELIN_USER");
                        else if (tokenInfo.codeReceive != 208)
                            throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT = {0}", tokenInfo.codeReceive));

                        // Cleared only after a good reply. A failure throws before this line, so
                        // the token is sent again once polling recovers.
                        systemSettings.SendToken = false;
                    }
                }
            });
        }

        //--------------------------------------------------
        public async Task<SuccessInfo> CloseConnection()
        {
            // Closes only the app socket and leaves the lines open. InitCompleted is cleared
            // whether or not the close succeeds.
            return await Task.Run(() =>
            {
                SuccessInfo readyflag = new SuccessInfo()
                {
                    success = true,
                    info = ""
                };
                try
                {
                    HelpersInterface.Logging_WriteLine("CLIENT", "Close connection");

                    readyflag = clientSocketInterfaceApp.CloseConnection();
                    if (!readyflag.success)
                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "clientSocketInterfaceApp: Close connection failed - " + readyflag.info);
                    else
                        HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketInterfaceApp disconnected from {0}:{1}", loginSettings.ServerIP, loginSettings.Port));
                }
                catch (Exception ex)
                {
                    HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Close connection failed - " + ex.Message);
                    InitCompleted = false;
                    readyflag.success = false;
                    readyflag.info = ex.Message;

                    if (ex.InnerException != null)
                    {
                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Close connection failed - Inner Exception: " + ex.InnerException.Message);
                        readyflag.info = readyflag.info + " - " + ex.InnerException.Message;
                    }
                    return readyflag;
                }

                InitCompleted = false;
                return readyflag;
            });
        }

        public async Task<SuccessInfo> CloseConnectionAll()
        {
            // Closes the app socket first, then each line in array order, awaiting each one.
            return await Task.Run(async () =>
            {
                SuccessInfo readyflag = new SuccessInfo()
                {
                    success = true,
                    info = ""
                };

                // Returns success without action when no lines were ever set up. A lost server
                // connection clears InitCompleted, but its lines are still open and are closed here.
                if (clientSocketLines == null)
                {
                    return readyflag;
                }

                HelpersInterface.Logging_WriteLine("DEBUG", "CloseConnectionAll");
                try
                {
                    HelpersInterface.Logging_WriteLine("CLIENT", "Close connection");

                    readyflag = clientSocketInterfaceApp.CloseConnection();
                    if (!readyflag.success)
                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "clientSocketInterfaceApp: Close connection failed - " + readyflag.info);
                    else
                        HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketInterfaceApp disconnected from {0}:{1}", loginSettings.ServerIP, loginSettings.Port));

                    if (clientSocketLines != null)
                    {
                        for (int count = 0; count < clientSocketLines.Length; count++)
                        {
                            // An exception from one line jumps to the catch, so the lines after it
                            // are not closed.
                            await clientSocketLines[count].CloseConnection();
                        }
                    }
                }
                catch (Exception ex)
                {
                    HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Close connection failed - " + ex.Message);
                    InitCompleted = false;
                    readyflag.success = false;
                    readyflag.info = ex.Message;

                    if (ex.InnerException != null)
                    {
                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", "Close connection failed - Inner Exception: " + ex.InnerException.Message);
                        readyflag.info = readyflag.info + " - " + ex.InnerException.Message;
                    }

                    return readyflag;
                }

                InitCompleted = false;
                return readyflag;
            });
        }
    }
}

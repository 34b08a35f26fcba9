/*
 * Keeps one line's socket session with a server: it connects, reads the line configuration and
 * panorama info once, then polls status and images and sends the commands the UI has queued.
 * InitConnection must succeed first, because it sets InitCompleted, and DoDataPolling returns at
 * once without it. DoDataPolling runs RefreshData until StopDataPolling cancels the token; on
 * other errors it waits with a backoff, or calls ReInit once a second until it reconnects. Every
 * request reuses ReceiveBuffer and the small send buffers, and results go to
 * systemSettings.Lines[SocketIndex], which the UI reads and writes as flags.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorreLin.Client
{
	public class DorreLinClientSocket
	{
		/// <summary>
		/// Index of this line in systemSettings.Lines and StatusInfoReady, and the number shown in
		/// every log message.
		/// </summary>
		public int SocketIndex;
		private IHelpers HelpersInterface;
        /// <summary>
        /// Set to a fresh instance on each InitConnection, so every line object has its own socket.
        /// </summary>
        public IDorreLinSocket clientSocketInterface;

        /// <summary>
        /// Stored only after both init requests succeed; ReInit and the disconnect log reuse it.
        /// </summary>
        private int Port;
		private byte[] sendBufferCompImage = new byte[1];
        private byte[] sendBufferCompPanorama = new byte[1];
        /// <summary>
        /// Two Int32 pan image coordinates, written at offsets 0 and 4 for TOURPOS_FROMPAN.
        /// </summary>
        private byte[] sendBufferTourPosFromPan = new byte[8];
        /// <summary>
        /// One-byte payload shared by SETMODE, TOURPOS and SNKCMD; it is refilled before each send.
        /// </summary>
        private byte[] sendBufferByte = new byte[1];
		/// <summary>
		/// Byte 0 holds the image compression rate; byte 1 is rewritten with the sector index
		/// before each sector request.
		/// </summary>
		private byte[] sendBufferSectorImage = new byte[2];

        /// <summary>
        /// Size of the header at the start of every reply. The payload starts at this offset, and
        /// every size check subtracts it.
        /// </summary>
        private int overhead = 8;

		/// <summary>
		/// Passed by ref to SendCmdToServer so the socket layer can fill or replace it; each reply
		/// overwrites the last one.
		/// </summary>
		private byte[] ReceiveBuffer;

        private CancellationTokenSource CancellationTokenSource;
        private bool InitCompleted;
        public bool IsRunning;
		/// <summary>
		/// Milliseconds between poll cycle starts. It stays 500 until InitConnection computes it
		/// from the settings.
		/// </summary>
		private long UpdateInterval = 500;
        /// <summary>
        /// Restarted at the start of each poll cycle, so the interval is measured from one cycle
        /// start to the next.
        /// </summary>
        private Stopwatch TimeSinceUpdate;

        private ReceivedInfo receivedInfo;
        private LineData lineData;
		private SettingsViewModel initSettings;
		private LoginViewModel loginSettings;
		private SystemViewModel systemSettings;

		//**************************************************************************************************/
		// CONSTRUCTOR
		//**************************************************************************************************/
		public DorreLinClientSocket()
        {
			// HelpersInterface is resolved once here; the logging in every method depends on it.
			TimeSinceUpdate = new Stopwatch();
			HelpersInterface = DependencyService.Get<IHelpers>();
		}

		//**************************************************************************************************/
		// PUBLIC SERVICES
		//**************************************************************************************************/
		//**************************************************************************************************/
		public async Task<SuccessInfo> InitConnection(int socketIndex, int port, LoginViewModel loginViewModel, SystemViewModel systemViewModel, bool withShortTimeout = false)
		{
			// The whole handshake runs on a pool thread because SendCmdToServer blocks until the
			// reply arrives.
			return await Task.Run(async () =>
			{
				loginSettings = loginViewModel;
				initSettings = loginViewModel.SettingsViewModel;
				systemSettings = systemViewModel;
				// Integer division in milliseconds: a Bildfrequenz of 4 gives 250 ms, and 3 gives
				// 333 ms with the fraction dropped.
				UpdateInterval = 1000 / loginViewModel.SettingsViewModel.Bildfrequenz;
				sendBufferCompPanorama[0] = initSettings.CompressionRatePanorama;
				sendBufferCompImage[0] = initSettings.CompressionRateImage;
				sendBufferSectorImage[0] = initSettings.CompressionRateImage;

				SocketIndex = socketIndex;
				SuccessInfo successInfo = new SuccessInfo();

				try
				{
                    // NewInstance asks DependencyService for a new object rather than the shared
                    // global one, so lines do not share a connection.
                    clientSocketInterface = DependencyService.Get<IDorreLinSocket>(DependencyFetchTarget.NewInstance);
					HelpersInterface.Logging_WriteLine("DEBUG", "Port = " + port.ToString());
					SuccessInfo success = clientSocketInterface.InitClient(loginViewModel.ServerIP, port, false);
					if (!success.success)
						throw new Exception(success.info);

					HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] connected to {1}:{2}", SocketIndex, loginViewModel.ServerIP, port));

					// A reply counts only if the call succeeded, the echoed code matches the
					// request and a payload follows the 8-byte header.
					receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_CONFIG_GET, null, ref ReceiveBuffer);
					if (!receivedInfo.success || receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_CONFIG_GET || receivedInfo.usedBufSizeReceive <= overhead)
					{
						HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] failed to connect to {1}:{2} [CONFIG_GET] - ", SocketIndex, loginViewModel.ServerIP, port) + receivedInfo.info);
						// Connected is cleared only on these two handshake failures; ReInit later
						// refuses to reconnect a line whose Connected is false.
						systemSettings.Lines[SocketIndex].Connected = false;
						throw new Exception(receivedInfo.info);
					}
					systemSettings.Lines[SocketIndex].LineConfig.SetData(ReceiveBuffer, overhead);

					receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMAINFO, null, ref ReceiveBuffer);
					if (!receivedInfo.success || receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMAINFO || receivedInfo.usedBufSizeReceive <= overhead)
					{
						HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] failed to connect to {1}:{2} [PANORAMAINFO] - ", SocketIndex, loginViewModel.ServerIP, port) + receivedInfo.info);
						systemSettings.Lines[SocketIndex].Connected = false;
						throw new Exception(receivedInfo.info);
					}
					systemSettings.Lines[SocketIndex].PanoramaInfo.SetData(ReceiveBuffer, overhead);

					// Port is kept for ReInit and CloseConnection only after both requests have
					// passed.
					Port = port;

					// Restarting here makes the first poll cycle wait a full UpdateInterval after
					// init.
					TimeSinceUpdate.Restart();
					InitCompleted = true;

					successInfo.success = true;
					successInfo.info = "";
					return successInfo;
				}
				catch (Exception e)
				{
					HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] Init failed - ", SocketIndex) + e.Message);
					successInfo.success = false;
					successInfo.info = e.Message;

					if (e.InnerException != null)
					{
						HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] Init failed - Inner Exception: ", SocketIndex) + e.InnerException.Message);
						successInfo.info += " - " + e.InnerException.Message;
					}

					HelpersInterface.Logging_WriteLine("DEBUG", string.Format("clientSocketLines[{0}] Failed Init -> CloseConnection", SocketIndex));
					// Any failure, including the throws above, closes the socket and marks the
					// line as Error; the caller gets the message, plus the inner exception's
					// message after " - ".
					await CloseConnection();
					InitCompleted = false;
					systemSettings.Lines[SocketIndex].ConnectionState = ErrorState.Error;
					return successInfo;
				}
			});
		}

		//**************************************************************************************************/
		public Task<SuccessInfo> ReInit()
		{
			return Task.Run(() =>
			{
				SuccessInfo SuccessInfo = new SuccessInfo();

				// Lines that failed the handshake are skipped; the new SuccessInfo is returned
				// unchanged.
				if (!systemSettings.Lines[SocketIndex].Connected)
				{
					return SuccessInfo;
				}

				try
				{
					HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] ReInit connection", SocketIndex));
					// Reconnects with the stored server IP and Port but skips CONFIG_GET and
					// PANORAMAINFO; the line data from the first init stays.
					SuccessInfo = clientSocketInterface.InitClient(loginSettings.ServerIP, Port, false);
					if (!SuccessInfo.success)
						throw new Exception(SuccessInfo.info);
					HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] connected to {1}:{2}", SocketIndex, loginSettings.ServerIP, Port));

					TimeSinceUpdate.Restart();
					InitCompleted = true;
					HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] ReInit completed", SocketIndex));
					return SuccessInfo;
				}
				catch (Exception e)
				{
					InitCompleted = false;
					HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] ReInit failed - ", SocketIndex) + e.Message);
					SuccessInfo.success = false;
					SuccessInfo.info = e.Message;

					if (e.InnerException != null)
					{
						HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] ReInit failed - Inner Exception: ", SocketIndex) + e.InnerException.Message);
						SuccessInfo.info += " - " + e.InnerException.Message;
					}
					return SuccessInfo;
				}
			});
        }

		//**************************************************************************************************/
		public async void DoDataPolling()
        {
            // Polling needs a completed init or reconnect, because RefreshData uses the socket and
            // systemSettings that InitConnection sets up.
            if (!InitCompleted)
				return;

			await Task.Run(async () =>
			{
				HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] Starting data polling", SocketIndex));
				// A new token source for each run, so StopDataPolling cancels only the run in
				// progress.
				CancellationTokenSource = new CancellationTokenSource();
				IsRunning = true;
				systemSettings.Lines[SocketIndex].ConnectionState = ErrorState.OK;
				// The backoff lives for the whole run and is reset after each successful
				// reconnect.
				var backoff = new ExponentialBackoff(5, 200, 1000, 10000);

				// RefreshData's loop has no normal exit, so this loop is left through its catch
				// blocks: by cancellation, or by a failure while reconnecting.
				while (true)
				{
					try
					{
						await RefreshData(CancellationTokenSource.Token);
						break;
					}
					catch (OperationCanceledException)
					{
						HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] Data polling stopped", SocketIndex));
						IsRunning = false;
						CancellationTokenSource.Dispose();
						break;
					}
					catch (Exception e)
					{
						// A socket or protocol error marks the line as Error; the next full cycle
						// of RefreshData sets it back to OK.
						systemSettings.Lines[SocketIndex].ConnectionState = ErrorState.Error;

                        HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] Data Polling - ", SocketIndex) + e.Message);

						if (e.InnerException != null)
							HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] Data Polling - Inner Exception: ", SocketIndex) + e.InnerException.Message);

						try
						{
							// If the socket still reports connected, waits for the backoff and
							// then restarts RefreshData on the same connection. If it is
							// disconnected, or the backoff throws, the code below reconnects.
							if (!clientSocketInterface.IsConnected())
								throw new Exception("Server not connected");

							await backoff.Delay();
						}
						catch (Exception e2)
						{
							HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] Data Polling ReConnect - ", SocketIndex) + e2.Message);

							if (clientSocketInterface.IsConnected())
							{
								HelpersInterface.Logging_WriteLine("DEBUG", string.Format("clientSocketLines[{0}] Failed Data Polling ReConnect -> CloseConnection", SocketIndex));
								// Closes the socket only while it still reports connected.
								await CloseConnection();
							}

							InitCompleted = false;
							try
							{
								// Tries ReInit once a second and checks the token before each try,
								// so StopDataPolling also ends the reconnect loop.
								while (true)
								{
									CancellationTokenSource.Token.ThrowIfCancellationRequested();
									SuccessInfo tryInit = await ReInit();
									if (tryInit.success)
									{
										// After a reconnect the backoff starts again from its
										// first delay, and the outer loop restarts RefreshData.
										backoff.Reset();
										break;
									}
									await Task.Delay(1000);
								}
							}
							catch (OperationCanceledException)
							{
								IsRunning = false;
								CancellationTokenSource.Dispose();
								break;
							}
							catch (Exception)
							{
								// Any other failure while reconnecting leaves the polling loop;
								// IsRunning and the token source are left as they are.
								break;
							}
						}
					}
				}
			});
		}

		//**************************************************************************************************/
		public void StopDataPolling()
		{
			HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] Stop data polling", SocketIndex));

			try
			{
				// A null check allows a call before any polling has started.
				if (CancellationTokenSource != null)
					CancellationTokenSource.Cancel();
			}
			catch (Exception)
			{
				HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] Stop data polling failed", SocketIndex));
			}
		}

		//**************************************************************************************************/
		private Task RefreshData(CancellationToken cancellationToken)
        {
            // One poll cycle: wait out UpdateInterval, optionally fetch status for the overview,
            // then fetch data for the shown line and send any pending commands. Any failed request
            // throws to DoDataPolling.
            return Task.Run(async () =>
            {
				while (true)
				{
					// Throws OperationCanceledException and terminates this task
					cancellationToken.ThrowIfCancellationRequested(); 

					// adjust UpdateInterval
					if (TimeSinceUpdate.ElapsedMilliseconds < UpdateInterval)
					{
						// Throws OperationCanceledException and terminates this task
						// if token is cancelled during polling intervall
						while (TimeSinceUpdate.ElapsedMilliseconds < UpdateInterval)
						{
							// Waits in 10 ms steps instead of one long delay, so a cancel ends the
							// wait within about one step.
							await Task.Delay(10);
							cancellationToken.ThrowIfCancellationRequested();
						}
					}
					TimeSinceUpdate.Restart();

					// Fetches status for the overview while it is requested for this line. Failed
					// replies are ignored here. This method never sets StatusInfoReady, so the
					// request repeats each cycle until it is set.
					if (systemSettings.GetStatusInfo && !systemSettings.StatusInfoReady[SocketIndex])
					{
						receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_STATUS, null, ref ReceiveBuffer);
						// The status payload must be exactly 200 bytes, so a reply of 208 bytes
						// passes and 207 or 209 fails.
						if (receivedInfo.success && receivedInfo.codeReceive == (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_STATUS && receivedInfo.usedBufSizeReceive - overhead == 200)
						{
							systemSettings.Lines[SocketIndex].LineData.LineState.SetData(ReceiveBuffer, overhead);
							// MessagingCenter subscribers are UI code, so the message is posted on
							// the main thread.
							Device.BeginInvokeOnMainThread(() =>
							{
								MessagingCenter.Send<object, int>(this, "SystemStatusInfoLineReady", SocketIndex);
							});
						}
					}

					// Data is fetched for every line when RotateLines is set, and otherwise only
					// for the current line.
					if (systemSettings.RotateLines || (systemSettings.RotateLines == false && systemSettings.CurrentLine == SocketIndex))
					{
						// A fresh LineData is filled each cycle and stored at the end, so readers
						// never see one that is half filled.
						lineData = new LineData();

						// GET LINE STATUS INFO
						receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_STATUS, null, ref ReceiveBuffer);
						if (receivedInfo.success == false)
							throw new Exception(receivedInfo.info);

						if (receivedInfo.usedBufSizeReceive - overhead != 200)
							throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_STATUS");

						if(receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_STATUS)
							throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_STATUS = {0}", receivedInfo.codeReceive));

						lineData.LineState.SetData(ReceiveBuffer, overhead);
						systemSettings.ErrorStateSumSystem = lineData.ErrorStateSumSystem;
						systemSettings.AlarmStateSumSystem = lineData.AlarmStateSumSystem;

						// GET LIVE IMAGE
						if (systemSettings.RefreshLiveImage)
						{
							receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_LIVEIMAGE, sendBufferCompImage, ref ReceiveBuffer);
							if (receivedInfo.success == false)
								throw new Exception(receivedInfo.info);

							if (receivedInfo.usedBufSizeReceive <= overhead)
								throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_LIVEIMAGE");

							if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_LIVEIMAGE)
								throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_LIVEIMAGE = {0}", receivedInfo.codeReceive));

							// The image is the reply minus the header: a 5008-byte reply gives a
							// 5000-byte buffer copied from offset 8.
							lineData.LiveImageBuffer = new byte[receivedInfo.usedBufSizeReceive - overhead];
							Buffer.BlockCopy(ReceiveBuffer, overhead, lineData.LiveImageBuffer, 0, (int)receivedInfo.usedBufSizeReceive - overhead);
							lineData.LiveImageDataValid = true;
						}


						// GET PANORAMA IMAGE
						if (systemSettings.RefreshPanoramaImage)
						{
							receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMAIMAGE_IR, sendBufferCompPanorama, ref ReceiveBuffer);
							if (receivedInfo.success == false)
								throw new Exception(receivedInfo.info);

							if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMAIMAGE_IR)
							{
								// Reply code -13 is not treated as an error: the image is marked
								// invalid and the cycle goes on. Any other mismatched code throws.
								if (receivedInfo.codeReceive == -13)
								{
									lineData.PanoramaDataValid = false;
								}
								else
									throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMAIMAGE_IR = {0}", receivedInfo.codeReceive));
							}
							else
							{
								if (receivedInfo.usedBufSizeReceive <= overhead)
									throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMAIMAGE_IR");

								lineData.PanoramaBuffer = new byte[receivedInfo.usedBufSizeReceive - overhead];
								Buffer.BlockCopy(ReceiveBuffer, overhead, lineData.PanoramaBuffer, 0, (int)receivedInfo.usedBufSizeReceive - overhead);
								ReceiveBuffer = null;
								lineData.PanoramaDataValid = true;
							}
						}

						// GET VIS LIVE IMAGE
						if (systemSettings.RefreshVisCamImage)
						{
							receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_VISLIVEIMAGE, sendBufferCompImage, ref ReceiveBuffer);
							if (receivedInfo.success == false)
								throw new Exception(receivedInfo.info);

							if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_VISLIVEIMAGE)
							{
								if (receivedInfo.codeReceive == -13)
								{
									lineData.VisCamDataValid = false;
								}
								else
									throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_VISLIVEIMAGE = {0}", receivedInfo.codeReceive));
							}
							else
							{
								if (receivedInfo.usedBufSizeReceive <= overhead)
									throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_VISLIVEIMAGE");

								lineData.VisImageBuffer = new byte[receivedInfo.usedBufSizeReceive - overhead];
								Buffer.BlockCopy(ReceiveBuffer, overhead, lineData.VisImageBuffer, 0, (int)receivedInfo.usedBufSizeReceive - overhead);
								lineData.VisCamDataValid = true;
							}
						}


						// GET SECTOR IMAGE
						if (systemSettings.RefreshSectorImage)
						{
							// The cast keeps only the low 8 bits of SectorIndex, because the
							// protocol carries it in one byte.
							sendBufferSectorImage[1] = (byte)systemSettings.Lines[SocketIndex].SectorIndex;
							receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_IR, sendBufferSectorImage, ref ReceiveBuffer);
							if (receivedInfo.success == false)
								throw new Exception(receivedInfo.info);

							if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_IR)
							{
								if (receivedInfo.codeReceive == -13)
								{
									lineData.SectorDataValid = false;
								}
								else
									throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_IR = {0}", receivedInfo.codeReceive));
							}
							else
							{
								if (receivedInfo.usedBufSizeReceive <= overhead)
									throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_IR");

								lineData.SectorImageBuffer = new byte[receivedInfo.usedBufSizeReceive - overhead];
								Buffer.BlockCopy(ReceiveBuffer, overhead, lineData.SectorImageBuffer, 0, (int)receivedInfo.usedBufSizeReceive - overhead);
								lineData.SectorDataValid = true;
							}
						}

						// GET SECTOR VIS IMAGE
						if (systemSettings.RefreshVisSectorImage)
						{
							sendBufferSectorImage[1] = (byte)systemSettings.Lines[SocketIndex].SectorIndex;
							receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_VIS, sendBufferSectorImage, ref ReceiveBuffer);
							if (receivedInfo.success == false)
								throw new Exception(receivedInfo.info);

							if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_VIS)
							{
								if (receivedInfo.codeReceive == -13)
								{
									lineData.VisSectorDataValid = false;
								}
								else
									throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_VIS = {0}", receivedInfo.codeReceive));
							}
							else
							{
								if (receivedInfo.usedBufSizeReceive <= overhead)
									throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_VIS");

								lineData.SectorVisImageBuffer = new byte[receivedInfo.usedBufSizeReceive - overhead];
								Buffer.BlockCopy(ReceiveBuffer, overhead, lineData.SectorVisImageBuffer, 0, (int)receivedInfo.usedBufSizeReceive - overhead);
								lineData.VisSectorDataValid = true;
							}
						}

						// Storing the object replaces the line's data in one assignment, and the
						// completed cycle sets the state back to OK.
						systemSettings.Lines[SocketIndex].LineData = lineData;
						systemSettings.Lines[SocketIndex].ConnectionState = ErrorState.OK;
					}
					else
					{
						// Lines that are not shown only sleep. This skips the commands below, so
						// their pending flags wait until the line is polled.
						await Task.Delay(200);
						continue;
					}

					// RESET ALARMS
					// Throws OperationCanceledException and terminates this task
					// if token is cancelled during comunication with peer
					cancellationToken.ThrowIfCancellationRequested();  

					// Command flags are cleared only after the server confirms, so a failure keeps
					// the flag and the command is sent again after recovery.
					if (systemSettings.Lines[SocketIndex].QuitAlarm)
					{
						receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_RESETALARMS, null, ref ReceiveBuffer);
						if (receivedInfo.success == false)
							throw new Exception(receivedInfo.info);

						// Acknowledgements may carry no payload, so these checks accept a reply of
						// exactly the 8 header bytes.
						if (receivedInfo.usedBufSizeReceive < overhead)
							throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_RESETALARMS");

						if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_RESETALARMS)
							throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_RESETALARMS = {0}", receivedInfo.codeReceive));

						systemSettings.Lines[SocketIndex].QuitAlarm = false;
					}

					// SET TOUR POS FROM PAN
					if (systemSettings.Lines[SocketIndex].SetTourPosFromPanWithAutoMode)
					{
						// Sends SETMODE with 2, the value the SET MODE block below uses for
						// manual, before the tour position is set.
						sendBufferByte[0] = 2;
						receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SETMODE, sendBufferByte, ref ReceiveBuffer);
						if (receivedInfo.success == false || receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SETMODE || receivedInfo.usedBufSizeReceive < overhead)
						{
							// If the mode change fails, the pending SetTourPosFromPan request is
							// dropped instead of sent. The auto-mode flag is cleared either way.
							systemSettings.Lines[SocketIndex].SetTourPosFromPan = false;
						}
						systemSettings.Lines[SocketIndex].SetTourPosFromPanWithAutoMode = false;
					}

					if (systemSettings.Lines[SocketIndex].SetTourPosFromPan)
					{
						Int32Extension.CopyToByteArray(systemSettings.Lines[SocketIndex].PanTourPos.p_image.Item1, sendBufferTourPosFromPan, 0);
						Int32Extension.CopyToByteArray(systemSettings.Lines[SocketIndex].PanTourPos.p_image.Item2, sendBufferTourPosFromPan, 4);
						receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS_FROMPAN, sendBufferTourPosFromPan, ref ReceiveBuffer);
						if (receivedInfo.success == false)
							throw new Exception(receivedInfo.info);

						// The reply must carry at least one Int32 after the header, so at least 12
						// bytes.
						if (receivedInfo.usedBufSizeReceive < overhead + sizeof(int))
							throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS_FROMPAN");

						if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS_FROMPAN)
							throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS_FROMPAN = {0}", receivedInfo.codeReceive));

						// The Int32 is read at offset 8 in the machine's byte order and passed to
						// subscribers as the result.
						int retValue = BitConverter.ToInt32(ReceiveBuffer, overhead);
						Device.BeginInvokeOnMainThread(() =>
						{
							MessagingCenter.Send<object, int>(this, "SetTourPosFromPanInfo", retValue);
						});
						systemSettings.Lines[SocketIndex].SetTourPosFromPan = false;
					}

					// SET TOUR POS SECTOR
					if (systemSettings.Lines[SocketIndex].SetTourPosSector)
					{
						sendBufferByte[0] = (byte)systemSettings.Lines[SocketIndex].SecTourPos;
						receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS, sendBufferByte, ref ReceiveBuffer);
						if (receivedInfo.success == false)
							throw new Exception(receivedInfo.info);

						if (receivedInfo.usedBufSizeReceive < overhead)
							throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS");

						if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS)
							throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS = {0}", receivedInfo.codeReceive));
						systemSettings.Lines[SocketIndex].SetTourPosSector = false;
					}

					// SEND SNK
					if (systemSettings.Lines[SocketIndex].SetSNKCmd)
					{
						// Unlike the other commands, this flag is cleared before sending, so a
						// failed SNK command is not repeated.
						systemSettings.Lines[SocketIndex].SetSNKCmd = false;
						sendBufferByte[0] = (byte)(int)systemSettings.Lines[SocketIndex].SNKCmd;
						receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SNKCMD, sendBufferByte, ref ReceiveBuffer);
						if (receivedInfo.success == false)
							throw new Exception(receivedInfo.info);

						if (receivedInfo.usedBufSizeReceive < overhead)
							throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_SNKCMD");

						if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SNKCMD)
							throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_SNKCMD = {0}", receivedInfo.codeReceive));
					}

					// SET MODE
					if (systemSettings.Lines[SocketIndex].SetModeManu || systemSettings.Lines[SocketIndex].SetModeAuto)
					{
						// Manual wins when both flags are set, and both are cleared after the
						// acknowledgement.
						if (systemSettings.Lines[SocketIndex].SetModeManu)
						{
							sendBufferByte[0] = 2; //manu
						}
						else
						{
							sendBufferByte[0] = 0;
						}
						receivedInfo = clientSocketInterface.SendCmdToServer(Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SETMODE, sendBufferByte, ref ReceiveBuffer);
						if (receivedInfo.success == false)
							throw new Exception(receivedInfo.info);

						if (receivedInfo.usedBufSizeReceive < overhead)
							throw new Exception("BufferSizeReceive ELVAZO_FDSSCL_CMDCODE_LINE_SETMODE");

						if (receivedInfo.codeReceive != (long)Commands.ELVAZO_FDSSCL_CMDCODE_LINE_SETMODE)
							throw new Exception(string.Format("CodeReceive ELVAZO_FDSSCL_CMDCODE_LINE_SETMODE = {0}", receivedInfo.codeReceive));

						systemSettings.Lines[SocketIndex].SetModeManu = false;
						systemSettings.Lines[SocketIndex].SetModeAuto = false;
					}
				}
			});
		}
		//**************************************************************************************************/
		public async Task<SuccessInfo> CloseConnection()
        {
            // Closing always clears InitCompleted, so DoDataPolling will not start on this
            // connection until a new init.
            return await Task.Run(() =>
            {
                SuccessInfo successInfo = new SuccessInfo() 
                {success = true, info = ""};

                try
                {
					HelpersInterface.Logging_WriteLine("CLIENT",  string.Format("clientSocketLines[{0}] Close connection", SocketIndex));
                    // A failure reported by the socket layer is logged and returned. Only an
                    // exception adds the inner exception's message to the returned info.
                    successInfo = clientSocketInterface.CloseConnection();
                    if (!successInfo.success)
						HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] Close connection failed - ", SocketIndex) + successInfo.info);
					else
						HelpersInterface.Logging_WriteLine("CLIENT", string.Format("clientSocketLines[{0}] disconnected from {1}:{2}", SocketIndex, loginSettings.ServerIP, Port));

                }
                catch (Exception e)
                {
                    HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] Close connection failed - ", SocketIndex) + e.Message);
                    InitCompleted = false;
                    successInfo.success = false;
                    successInfo.info = e.Message;

					if (e.InnerException != null)
					{
						HelpersInterface.Logging_WriteLine("CLIENT_ERROR", string.Format("clientSocketLines[{0}] Close connection failed - Inner Exception: ", SocketIndex) + e.InnerException.Message);
						successInfo.info += " - " + e.InnerException.Message;
					}

					return successInfo;
                }

				InitCompleted = false;
				return successInfo;
            });
        }
        //**************************************************************************************************/
    }
}

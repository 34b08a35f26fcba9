using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using DorreLin.Client;
using Xamarin.Forms;

[assembly: Dependency(typeof(DorreLin.Droid.DorreLinSocket))]
namespace DorreLin.Droid
{
	/// <summary>
	/// Registered with the Xamarin.Forms DependencyService. The socket, the 1 MiB scratch buffer
	/// and the errorReceive flag are shared by all calls, so calls must not overlap.
	/// </summary>
	public class DorreLinSocket : IDorreLinSocket
	{
		//===============================================================================================================

		public bool IsServerReachable(string serverip)
		{
			using Ping pingSender = new Ping();

			try
			{
				// The wait is 500 ms. Any failure, including an exception, counts as unreachable.
				PingReply reply = pingSender.Send(serverip, 500);
				if (reply != null && reply.Status == IPStatus.Success)
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		//===============================================================================================================

		public SuccessInfo InitClient(string serverip, int port, bool withShortTimeout = false)
		{
			SuccessInfo res = new SuccessInfo();

			try
			{
				IPEndPoint serverEndPoint = new IPEndPoint(IPAddress.Parse(serverip), port);

				// A socket from an earlier call, failed or replaced, is closed first.
				clientSocket?.Close();
				// create socket on protocol Tcp 
				clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				// SET EXTERNAL PARAMETERS
				clientSocket.SendTimeout = 15000;
				clientSocket.ReceiveTimeout = 5000;

				// if server not reachable connect should return exception
				IAsyncResult ar = clientSocket.BeginConnect(serverEndPoint, null, clientSocket);

				int waitTime = 30000;

				// The short 500 ms wait suits quick probing. Otherwise the connect may take up to
				// 30 s.
				if (withShortTimeout)
					waitTime = 500;

				// waiting till connected or timeout occurs				
				ar.AsyncWaitHandle.WaitOne(waitTime);

				// is the connection completed?
				if (!ar.IsCompleted)
				{
					// connection timed out
					clientSocket.Close();  
					res.info = "Socket connection timed out.";
					res.success = false;
					return res;
				}                                           

				// EndConnect throws if the attempt completed with an error. That error is reported
				// through the catch blocks.
				clientSocket.EndConnect(ar);			

				res.success = clientSocket.Connected;
				return res;
			}
			catch (SocketException ex)
			{
				res.success = false;
				res.info = ex.Message;
				if (ex.InnerException != null)
					res.info += " - " + ex.InnerException.Message;
				return res;
			}
			catch (Exception ex)
			{
				res.success = false;
				res.info = ex.Message;
				if (ex.InnerException != null)
					res.info += " - " + ex.InnerException.Message;
				return res;
			}
		}

		//===============================================================================================================

		public SuccessInfo InitClientDNS(string serverdns, ref string serverip, int port, bool withShortTimeout = false)
		{
			SuccessInfo res = new SuccessInfo();

			try
			{
				IPHostEntry serverHostEntry = Dns.GetHostEntry(serverdns);

				for (int i = 0; i < serverHostEntry.AddressList.Length; i++)
				{
					IPAddress serverCurrentIpAdress = serverHostEntry.AddressList[i];
					IPEndPoint serverEndPoint = new IPEndPoint(serverCurrentIpAdress, port);

					// A socket from an earlier call or address, failed or replaced, is closed first.
					clientSocket?.Close();
					// create socket on protocol Tcp, in the address's own family (IPv4 or IPv6)
					clientSocket = new Socket(serverCurrentIpAdress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					// SET EXTERNAL PARAMETERS
					clientSocket.SendTimeout = 15000;
					clientSocket.ReceiveTimeout = 5000;

					// if server not reachable connect should return exception
					IAsyncResult ar = clientSocket.BeginConnect(serverEndPoint, null, clientSocket);


					int waitTime = 30000;

					if (withShortTimeout)
						waitTime = 500;

					// waiting till connected or timeout occurs				
					ar.AsyncWaitHandle.WaitOne(waitTime);

					// is the connection completed?
					if (!ar.IsCompleted)
					{
						// connection timed out
						clientSocket.Close();
						// A timeout on an earlier address moves on to the next one. Only a timeout
						// on the last address is reported as a timeout.
						if (i == serverHostEntry.AddressList.Length - 1)
						{
							res.info = "Socket connection timed out.";
							res.success = false;
							break;
						}
						continue;  
					}

					try
					{
						clientSocket.EndConnect(ar);
					}
					catch (SocketException) when (i < serverHostEntry.AddressList.Length - 1)
					{
						// A refused earlier address moves on to the next one, as a timeout does.
						continue;
					}
					// serverip is changed only when a connect attempt completes, and it is then
					// set to the address that was used.
					serverip = serverCurrentIpAdress.ToString();

					res.success = clientSocket.Connected;
					break;
				}

				return res;
			}
			catch (SocketException ex)
			{
				res.success = false;
				res.info = ex.Message;
				if (ex.InnerException != null)
					res.info += " - " + ex.InnerException.Message;
				return res;
			}
			catch (Exception ex)
			{
				res.success = false;
				res.info = ex.Message;
				if (ex.InnerException != null)
					res.info += " - " + ex.InnerException.Message;
				return res;
			}
		}

		//===============================================================================================================

		byte[] intBufDataReceive = new byte[1048576];

		//===============================================================================================================

		bool errorReceive = false;

		public ReceivedInfo SendCmdToServer(uint CodeSend, byte[] BufDataSend, ref byte[] BufDataReceive)
		{
			BufDataReceive = null;
			ReceivedInfo res = new ReceivedInfo();

			res.success = false;

			IHelpers deviceHelpers = DependencyService.Get<IHelpers>();

			try
			{
				int rxlen = 0;

				// A previous reply failed part way, so its leftover bytes are drained first.
				// Otherwise they would be parsed as the header of this reply. Only what is already
				// Available is drained, at most 1 MiB.
				if (errorReceive == true)
				{
					rxlen = clientSocket.Receive(intBufDataReceive, 0, Math.Min(clientSocket.Available, intBufDataReceive.Length), 0);
					errorReceive = false;
				}

				uint BufSizeData = 0;

				if (BufDataSend != null)
					BufSizeData = (uint)BufDataSend.Length;

				// Frame layout is a 4-byte total length that counts the header itself, then a
				// 4-byte code, then the payload, in BitConverter's platform byte order. A 10-byte
				// payload gives TotalSize 18.
				uint TotalSize = 4 + 4 + BufSizeData;

				byte[] intBufDataSend = new byte[TotalSize];

				Buffer.BlockCopy(BitConverter.GetBytes(TotalSize), 0, intBufDataSend, 0, 4);
				Buffer.BlockCopy(BitConverter.GetBytes(CodeSend), 0, intBufDataSend, 4, 4);

				if (BufDataSend != null)
					Buffer.BlockCopy(BufDataSend, 0, intBufDataSend, 4 + 4, BufDataSend.Length);

				if (clientSocket.Send(intBufDataSend) != TotalSize)
				{
					res.info = "SendCmdToServer BytesSend";
					return res;
				}

				// receive the data from server
				int timeouts = 0;
				// Reads ask only for Available bytes. With nothing there yet, this first zero-byte
				// Receive still blocks until data arrives or the 5 s ReceiveTimeout throws; the loop
				// then reads what came, in up to 8 polls of 5 ms.
				rxlen = clientSocket.Receive(intBufDataReceive, 0, Math.Min(clientSocket.Available, intBufDataReceive.Length), 0);
				while (rxlen == 0)
				{
					System.Threading.Thread.Sleep(5);
					timeouts++;
					rxlen = clientSocket.Receive(intBufDataReceive, 0, Math.Min(clientSocket.Available, intBufDataReceive.Length), 0);
					if (timeouts == 8)
						break;
				}

				// At least the 8-byte header must be present before the length and code can be
				// read.
				if (rxlen < 4 + 4)
				{
					res.info = "SendCmdToServer BufferSizeReceive = " + rxlen;
					// Marks the stream as possibly holding unread reply bytes for the next call.
					errorReceive = true;
					return res;
				}

				uint Total = BitConverter.ToUInt32(intBufDataReceive, 0);

				// copy received answer code
				int codeReceive = BitConverter.ToInt32(intBufDataReceive, 4);

				int currRxLen = rxlen;

				// Total must cover the header and the bytes already read, and it must fit an int
				// so it can size the array and compare with currRxLen.
				if (Total < 4 + 4 || Total < (uint)currRxLen || Total > int.MaxValue)
				{
					res.info = "SendCmdToServer BufferSizeReceive = " + Total;
					errorReceive = true;
					return res;
				}

				BufDataReceive = new byte[Total];
				if (BufDataReceive == null)
				{
					res.info = "SendCmdToServer AllocReceiveBuffer";
					errorReceive = true;
					return res;
				}

				// The whole frame, header included, is kept in BufDataReceive.
				Buffer.BlockCopy(intBufDataReceive, 0, BufDataReceive, 0, currRxLen);

				timeouts = 0;
				// The rest of the frame is collected by polling. The reply fails after 200 empty
				// polls of 5 ms each, about 1 s with no new data. Any received data does not reset
				// that count.
				while (currRxLen < Total)
				{
					System.Threading.Thread.Sleep(5);

					rxlen = clientSocket.Receive(BufDataReceive, currRxLen, Math.Min(clientSocket.Available, BufDataReceive.Length - currRxLen), 0);

					if (rxlen == 0)
						timeouts++;
					else
						currRxLen += rxlen;

					if (timeouts == 200)
					{
						res.info = "SendCmdToServer BufferSizeReceive";
						errorReceive = true;
						return res;
					}
				}

				// This length includes the 8-byte header.
				res.usedBufSizeReceive = currRxLen;
				res.codeReceive = codeReceive;
				res.success = true;

			}
			catch (SocketException ex)
			{
				res.info = ex.Message;
				if (ex.InnerException != null)
					res.info += " - " + ex.InnerException.Message;
			}
			catch (Exception ex)
			{
				res.info = ex.Message;
				if (ex.InnerException != null)
					res.info += " - " + ex.InnerException.Message;
			}

			return res;
		}

		//===============================================================================================================

		public SuccessInfo CloseConnection()
		{
			SuccessInfo res = new SuccessInfo();

			// No connect has been attempted yet, so there is nothing to close.
			if (clientSocket == null)
			{
				res.success = false;
				return res;
			}

			try
			{
				// Shutdown is only done on a connected socket. The socket is closed either way, and
				// an already disconnected socket still counts as closed successfully.
				if (clientSocket.Connected)
				{
					clientSocket.Shutdown(SocketShutdown.Both);
				}
				clientSocket.Close();

				res.success = true;
				return res;
			}
			catch (SocketException ex)
			{
				// A Shutdown that failed on a reset socket still leaves it to be closed.
				clientSocket.Close();
				res.success = false;
				res.info = ex.Message;
				if (ex.InnerException != null)
					res.info += " - " + ex.InnerException.Message;
				return res;
			}
			catch (Exception ex)
			{
				res.success = false;
				res.info = ex.Message;
				if (ex.InnerException != null)
					res.info += " - " + ex.InnerException.Message;
				return res;
			}
		}


		//===============================================================================================================

		public bool IsConnected()
		{
			if (clientSocket == null)
				return false;

			return clientSocket.Connected;
		}

		//===============================================================================================================

		Socket clientSocket;

		//===============================================================================================================
	}

}

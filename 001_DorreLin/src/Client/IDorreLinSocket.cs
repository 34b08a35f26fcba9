/*
 * Defines the client socket contract: connect to a server by IP or DNS name, send numbered
 * commands with byte buffers, check or close the link, and report outcomes through two small
 * result structs.
 */
namespace DorreLin.Client
{
    public interface IDorreLinSocket
    {
        bool IsServerReachable(string serverip);
        SuccessInfo InitClient(string serverip, int port, bool withShortTimeout = false);
        SuccessInfo InitClientDNS(string serverDNS, ref string serverip, int port, bool withShortTimeout = false);
        /// <summary>
        /// BufDataReceive is passed by ref, so an implementation can replace the caller's array
        /// rather than only fill it.
        /// </summary>
        ReceivedInfo SendCmdToServer(uint CodeSend, byte[] pBufDataSend, ref byte[] BufDataReceive);
        SuccessInfo CloseConnection();
        bool IsConnected();
    }

    public struct ReceivedInfo
    {
        public bool success;
        public string info;
        public long codeReceive;
        public long usedBufSizeReceive;
    }

    public struct SuccessInfo
    {
        public bool success;
        public string info;
    }
}

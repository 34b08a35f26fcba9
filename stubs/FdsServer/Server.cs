// Stand-in for the fire-detection server that the app connects to: it speaks the app's frames on
// 127.0.0.1 only, keeps each line's state and serves images it makes itself. It commands no
// camera or swivel head.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FdsServer
{
    public class ServerOptions
    {
        public int Port = 5000;
        public int Lines = 3;
        public int Sectors = 4;
        public int Maps = 2;
        public string Name = "FDS Server";
        public byte UserLevel = 1;
        public HashSet<int> AlarmLines = new HashSet<int>();
        public HashSet<int> ErrorLines = new HashSet<int>();
        public HashSet<int> NoPanoramaLines = new HashSet<int>();
        public HashSet<int> VisCamLines = new HashSet<int>();
        public HashSet<int> OtherManualLines = new HashSet<int>();
        public HashSet<int> SetupLines = new HashSet<int>();
        public bool RefuseRegister;

        /// <summary>
        /// --error gives a line a camera fault and the application a power supply fault.
        /// --port P --lines N --name NAME --userlevel L --refuse, and line numbers from 1 after
        /// --alarm, --error, --no-panorama, --viscam, --other-manual and --setup.
        /// </summary>
        public static ServerOptions Parse(string[] args)
        {
            var options = new ServerOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => args[++i];
                switch (args[i])
                {
                    case "--port": options.Port = int.Parse(Next()); break;
                    case "--lines": options.Lines = int.Parse(Next()); break;
                    case "--name": options.Name = Next(); break;
                    case "--userlevel": options.UserLevel = byte.Parse(Next()); break;
                    case "--refuse": options.RefuseRegister = true; break;
                    case "--alarm": options.AlarmLines.Add(int.Parse(Next()) - 1); break;
                    case "--error": options.ErrorLines.Add(int.Parse(Next()) - 1); break;
                    case "--no-panorama": options.NoPanoramaLines.Add(int.Parse(Next()) - 1); break;
                    case "--viscam": options.VisCamLines.Add(int.Parse(Next()) - 1); break;
                    case "--other-manual": options.OtherManualLines.Add(int.Parse(Next()) - 1); break;
                    case "--setup": options.SetupLines.Add(int.Parse(Next()) - 1); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return options;
        }
    }

    /// <summary>
    /// One app registration as the server received it.
    /// </summary>
    public class Registration
    {
        public string AppName;
        public int ClientId;
        public string Token;
        public bool IsIOS;
    }

    public class Server
    {
        public readonly ServerOptions Options;
        public readonly LineState[] Lines;
        public readonly ConcurrentQueue<Registration> Registrations = new ConcurrentQueue<Registration>();
        public byte LastMapCompression;
        public byte LastMapNumber;
        public event Action<string> Log;
        /// <summary>
        /// The line connections the app holds open.
        /// </summary>
        public int LineConnections;

        readonly List<TcpListener> listeners = new List<TcpListener>();
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly List<TcpClient> appClients = new List<TcpClient>();
        readonly ConcurrentDictionary<string, byte[]> images = new ConcurrentDictionary<string, byte[]>();
        readonly object sync = new object();

        public Server(ServerOptions options)
        {
            Options = options;
            Lines = new LineState[options.Lines];
            for (int i = 0; i < options.Lines; i++)
            {
                Lines[i] = new LineState(i, options.Sectors)
                {
                    WithVisCam = options.VisCamLines.Contains(i),
                    WithPanorama = !options.NoPanoramaLines.Contains(i),
                    LineError = options.ErrorLines.Contains(i),
                    LineAlarm = (byte)(options.AlarmLines.Contains(i) ? 2 : 0),
                };
                if (options.OtherManualLines.Contains(i))
                    Lines[i].Mode = 2;
                if (options.SetupLines.Contains(i))
                    Lines[i].Mode = 3;
            }
        }

        public bool Running { get; private set; }

        /// <summary>
        /// Listens on the app port and on port + i + 1 for line i, on the loopback address only.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                Listen(Options.Port, -1);
                for (int i = 0; i < Lines.Length; i++)
                    Listen(Options.Port + i + 1, i);
                Running = true;
            }
            Log?.Invoke(string.Format("listening on 127.0.0.1:{0}, {1} lines on ports {2} to {3}", Options.Port, Lines.Length, Options.Port + 1, Options.Port + Lines.Length));
        }

        /// <summary>
        /// Closes the listeners and every connection; the line state is kept for a new Start.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                foreach (TcpListener listener in listeners)
                    listener.Stop();
                foreach (TcpClient client in clients)
                    client.Close();
                listeners.Clear();
                clients.Clear();
                appClients.Clear();
                Running = false;
            }
            Log?.Invoke("stopped");
        }

        /// <summary>
        /// Closes the app port and its connections; the lines keep theirs.
        /// </summary>
        public void StopApp()
        {
            lock (sync)
            {
                listeners[0].Stop();
                foreach (TcpClient client in appClients)
                    client.Close();
            }
            Log?.Invoke("app port stopped");
        }

        void Listen(int port, int line)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            listeners.Add(listener);
            new Thread(() => Accept(listener, line)) { IsBackground = true, Name = "accept " + port }.Start();
        }

        void Accept(TcpListener listener, int line)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                client.NoDelay = true;
                lock (sync)
                {
                    clients.Add(client);
                    if (line < 0)
                        appClients.Add(client);
                }
                new Thread(() => Serve(client, line)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client, int line)
        {
            var connection = new object();
            if (line >= 0)
                Interlocked.Increment(ref LineConnections);
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    var header = new byte[8];
                    while (ReadFully(stream, header))
                    {
                        uint total = BitConverter.ToUInt32(header, 0);
                        int code = BitConverter.ToInt32(header, 4);
                        if (total < 8 || total > 1 << 20)
                            return;
                        var payload = new byte[total - 8];
                        if (!ReadFully(stream, payload))
                            return;

                        byte[] reply;
                        int replyCode = code;
                        if (line < 0)
                            reply = HandleApp(code, payload, ref replyCode);
                        else
                            reply = HandleLine(Lines[line], connection, code, payload, ref replyCode);

                        var frame = new byte[8 + reply.Length];
                        BitConverter.GetBytes((uint)frame.Length).CopyTo(frame, 0);
                        BitConverter.GetBytes(replyCode).CopyTo(frame, 4);
                        reply.CopyTo(frame, 8);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The connection is gone.
            }
            finally
            {
                lock (sync)
                {
                    clients.Remove(client);
                    appClients.Remove(client);
                }
                if (line >= 0)
                {
                    ReleaseManual(Lines[line], connection);
                    Interlocked.Decrement(ref LineConnections);
                }
            }
        }

        static void ReleaseManual(LineState state, object connection)
        {
            lock (state)
            {
                // Manual mode ends with the connection that held it.
                if (state.HeldBy(connection))
                    state.SetMode(0, connection);
            }
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        byte[] HandleApp(int code, byte[] payload, ref int replyCode)
        {
            switch (code)
            {
                case 208:
                    if (payload.Length < 296)
                    {
                        replyCode = -12;
                        return new byte[0];
                    }
                    if (Options.RefuseRegister)
                    {
                        replyCode = -15;
                        return new byte[0];
                    }
                    var registration = new Registration
                    {
                        AppName = CString(payload, 0, 32),
                        ClientId = BitConverter.ToInt32(payload, 32),
                        Token = CString(payload, 36, 256),
                        IsIOS = payload[292] != 0,
                    };
                    Registrations.Enqueue(registration);
                    Log?.Invoke(string.Format("register '{0}' id {1} token '{2}'", registration.AppName, registration.ClientId, registration.Token));
                    var reply = new byte[33];
                    Encoding.UTF8.GetBytes(Options.Name).Take(31).ToArray().CopyTo(reply, 0);
                    reply[32] = Options.UserLevel;
                    return reply;
                case 100:
                    var interfaces = new byte[756];
                    for (int i = 0; i < Lines.Length; i++)
                        interfaces[720 + i] = 1;
                    return interfaces;
                case 206:
                    if (payload.Length < 2 || payload[1] < 1 || payload[1] > Options.Maps)
                    {
                        replyCode = -13;
                        return new byte[0];
                    }
                    LastMapCompression = payload[0];
                    LastMapNumber = payload[1];
                    return Image("map" + payload[1], 608 + 32 * payload[1], 480, 40, 40, (byte)(80 * payload[1]), payload[1] + 1);
                default:
                    replyCode = -10;
                    return new byte[0];
            }
        }

        byte[] HandleLine(LineState state, object connection, int code, byte[] payload, ref int replyCode)
        {
            lock (state)
            {
                state.Update();
                int n = state.Index;
                byte hue = (byte)(60 + 60 * (n % 4));
                switch (code)
                {
                    case 101:
                        return state.Config(Options.Maps);
                    case 141:
                        return state.PanoramaInfo();
                    case 102:
                        state.StatusRequests++;
                        byte systemAlarm = 0;
                        foreach (LineState other in Lines)
                            systemAlarm = Math.Max(systemAlarm, other == state ? state.LineAlarm : Volatile.Read(ref other.LineAlarm));
                        return state.Status(connection, systemAlarm, Lines.Any(other => other.LineError));
                    case 103:
                        state.LastImageCompression = First(payload);
                        return Image("ir" + n, 320 + 16 * n, 240, 200, hue, 40, 0);
                    case 126:
                        if (!state.WithVisCam)
                            break;
                        state.LastImageCompression = First(payload);
                        return Image("vis" + n, 400 + 16 * n, 300, hue, 200, 200, 0);
                    case 132:
                        if (!state.WithPanorama)
                            break;
                        state.LastPanoramaCompression = First(payload);
                        return Image("pan" + n, LineState.PanoramaWidth, LineState.PanoramaHeight, 200, hue, 40, state.SectorNames.Length);
                    case 109:
                    case 128:
                        if (code == 128 && !state.WithVisCam)
                            break;
                        if (payload.Length < 2 || payload[1] >= state.SectorNames.Length)
                            break;
                        state.LastSectorRequest = payload[1];
                        return Image((code == 109 ? "sir" : "svis") + n + "_" + payload[1], 240 + 20 * payload[1], 180, 200, hue, (byte)(50 * payload[1]), payload[1] + 1);
                    case 104:
                        state.SetMode(First(payload), connection);
                        return new byte[0];
                    case 105:
                        if (state.HeldBy(connection) && state.WithSNK)
                            state.SNKCmd = First(payload);
                        return new byte[0];
                    case 106:
                        if (First(payload) >= 1 && First(payload) <= state.SectorNames.Length)
                            state.SectorIndex = (byte)(First(payload) - 1);
                        return new byte[0];
                    case 107:
                        state.LineAlarm = 0;
                        state.ResetAlarmCount++;
                        return new byte[0];
                    case 133:
                        if (payload.Length < 8)
                        {
                            replyCode = -12;
                            return new byte[0];
                        }
                        int sector = state.SectorAt(BitConverter.ToInt32(payload, 0));
                        state.SectorIndex = (byte)sector;
                        return BitConverter.GetBytes(sector);
                    default:
                        replyCode = -10;
                        return new byte[0];
                }
                // The line has no such image.
                replyCode = -13;
                return new byte[0];
            }
        }

        byte[] Image(string key, int width, int height, byte r, byte g, byte b, int stripes)
        {
            return images.GetOrAdd(key, _ => PngImage.Make(width, height, r, g, b, stripes));
        }

        static byte First(byte[] payload) => payload.Length > 0 ? payload[0] : (byte)0;

        static string CString(byte[] data, int offset, int size)
        {
            return Encoding.UTF8.GetString(data, offset, size).Split('\0')[0];
        }
    }
}

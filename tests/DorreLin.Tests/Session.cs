using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DorreLin.Host;
using FdsServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorreLin.Tests
{
    /// <summary>
    /// The app started on the stand-in host against the stand-in server, with a settings file of
    /// its own; steps are typed as a user types them.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly Server Server;
        public AppHost Host;
        public readonly string SettingsPath = Path.Combine(Path.GetTempPath(), "dorrelin-test-" + Guid.NewGuid().ToString("N") + ".json");

        public Session(params string[] serverArgs)
        {
            ServerOptions options = ServerOptions.Parse(serverArgs);
            options.Port = FreePorts(options.Lines + 1);
            Server = new Server(options);
            Server.Start();
            AppHost.Firebase.Token = "host-token-1";
            AppHost.Firebase.NotificationsAllowed = true;
            HostStoreSettings.FilePath = SettingsPath;
            Start();
        }

        public int Port => Server.Options.Port;

        public void Start()
        {
            Host = new AppHost();
            Host.Start();
        }

        /// <summary>
        /// Ends the app and starts it again on the same settings.
        /// </summary>
        public void Restart()
        {
            Host.Stop();
            Start();
        }

        public void Do(string step)
        {
            string said = Host.Do(step);
            Assert.True(said == null, step + ": " + said);
        }

        public string Screen => Host.Screen();

        /// <summary>
        /// Waits until the screen shows text, and returns that screen.
        /// </summary>
        public string WaitFor(string text, int seconds = 10)
        {
            return WaitFor(screen => screen.Contains(text), "'" + text + "'", seconds);
        }

        public string WaitFor(Func<string, bool> shown, string what, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            string screen = Screen;
            while (!shown(screen))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    Assert.Fail("the screen did not show " + what + " in time:\n" + screen + "\nlog:\n" + Host.Do("log"));
                Thread.Sleep(50);
                screen = Screen;
            }
            return screen;
        }

        /// <summary>
        /// Waits until a condition on the server or the app holds.
        /// </summary>
        public static void Eventually(Func<bool> condition, string what, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    Assert.Fail(what + " did not happen in time");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Fills the first-run panel, so the login page is ready.
        /// </summary>
        public Session FirstRun(string appName = "Tester")
        {
            WaitFor("First start");
            Do("type App name = " + appName);
            Do("tap Done");
            WaitFor(screen => !screen.Contains("First start"), "the login page");
            return this;
        }

        /// <summary>
        /// Connects by typing the server's address and port and tapping Connect.
        /// </summary>
        public string Connect(string page)
        {
            Do("type Server IP address = 127.0.0.1");
            Do("type Port = " + Port);
            Do("tap Connect");
            return WaitFor("== " + page);
        }

        public void Dispose()
        {
            Host.Stop();
            Server.Stop();
            File.Delete(SettingsPath);
        }

        static int nextPort = 21000 + Environment.ProcessId % 200 * 50;

        /// <summary>
        /// The first of count free loopback ports in a row.
        /// </summary>
        static int FreePorts(int count)
        {
            while (true)
            {
                int first = Interlocked.Add(ref nextPort, count + 1) - count - 1;
                if (Enumerable.Range(first, count).All(Free))
                    return first;
            }
        }

        static bool Free(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}

using System.Linq;
using FdsServer;
using Xunit;

namespace DorreLin.Tests
{
    /// <summary>
    /// Start, first run, connect, saved servers, automatic reconnect, settings and info page.
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void StartShowsTheLoginPageWithTheFirstRunPanel()
        {
            using var session = new Session("--lines", "1");
            string screen = session.WaitFor("== LoginPage: Connection");
            // The App ID is shown read-only and equals the settings' formatted ID.
            Assert.Contains("entry App ID (): " + session.Host.App.AppData.LoginViewModel.SettingsViewModel.AppIDString + " (read-only)", screen);
            Assert.Contains("button: Connect", screen);
        }

        [Fact]
        public void FirstRunNeedsANameAndKeepsNameAndIdForTheNextStart()
        {
            using var session = new Session("--lines", "1");
            session.WaitFor("First start");
            string appId = session.Host.App.AppData.LoginViewModel.SettingsViewModel.AppIDString;
            // Three groups of three digits separated by spaces, e.g. "123 456 789".
            Assert.Matches(@"^\d{3} \d{3} \d{3}$", appId);

            // A name of spaces only counts as empty, so Done stays disabled.
            session.Do("type App name =    ");
            Assert.Equal("button Done disabled", ButtonState(session, "Done"));

            session.Do("type App name = Control room");
            session.Do("tap Done");
            session.WaitFor(screen => !screen.Contains("First start"), "the panel closed");

            // Both name and ID must survive the restart, and the first-run panel must not come
            // back.
            session.Restart();
            string restarted = session.WaitFor("== LoginPage");
            Assert.DoesNotContain("First start", restarted);
            Assert.Equal("Control room", session.Host.App.AppData.LoginViewModel.SettingsViewModel.AppName);
            Assert.Equal(appId, session.Host.App.AppData.LoginViewModel.SettingsViewModel.AppIDString);
        }

        static string ButtonState(Session session, string text)
        {
            // This taps the button. The host answers "button disabled: TEXT" for a disabled
            // button, and any other answer counts as enabled, in which case the tap has already
            // acted on the app.
            return session.Host.Do("tap " + text) == "button disabled: " + text ? "button " + text + " disabled" : "enabled";
        }

        [Fact]
        public void ConnectWithSeveralLinesRegistersAndOpensTheOverview()
        {
            using var session = new Session("--lines", "3");
            session.FirstRun("Tablet 7");
            string screen = session.Connect("SystemPage");

            // The last registration the server received carries the first-run name and, as client
            // ID, the App ID.
            Registration registration = session.Server.Registrations.Last();
            Assert.Equal("Tablet 7", registration.AppName);
            Assert.Equal(session.Host.App.AppData.LoginViewModel.SettingsViewModel.AppID, registration.ClientId);
            // Three lines give three tiles.
            session.WaitFor(s => s.Split('\n').Count(line => line.StartsWith("tile: Line")) == 3, "three tiles");
        }

        [Fact]
        public void CompletedOnThePortEntryConnectsAndOneLineOpensTheLinePage()
        {
            using var session = new Session("--lines", "1");
            session.FirstRun();
            session.Do("type Server IP address = 127.0.0.1");
            session.Do("type Port = " + session.Port);
            // Done on the port keyboard connects like the Connect button. With one line, the line
            // page opens instead of the overview.
            session.Do("complete Port");
            session.WaitFor("== LinePage");
            session.WaitFor("label: Line 1");
        }

        [Fact]
        public void ConnectErrorsShowAnAlertAndStayOnTheLoginPage()
        {
            // With --refuse, the three tries below meet three errors in order. A port that is not
            // a number fails before any connection, port + 9 has nothing listening, and the right
            // port reaches the server, which denies access.
            using var session = new Session("--lines", "1", "--refuse");
            session.FirstRun();
            session.Do("type Server IP address = 127.0.0.1");

            session.Do("type Port = 50a");
            session.Do("tap Connect");
            session.WaitFor("ALERT Connection error: The connection could not be established. / Invalid port number.");
            session.Do("answer OK");

            session.Do("type Port = " + (session.Port + 9));
            session.Do("tap Connect");
            session.WaitFor("ALERT Connection error: The connection could not be established. / Connection refused");
            session.Do("answer OK");

            session.Do("type Port = " + session.Port);
            session.Do("tap Connect");
            string screen = session.WaitFor("ALERT Connection error: The connection could not be established. / Access denied");
            Assert.StartsWith("== LoginPage", screen);
            // After the failed connect the page is no longer busy.
            Assert.DoesNotContain("busy", screen);
        }

        [Fact]
        public void ConnectByDnsNameKeepsTheResolvedAddress()
        {
            using var session = new Session("--lines", "2");
            session.FirstRun();
            session.Do("pick Address type = DNS");
            session.Do("type Server name = localhost");
            session.Do("type Port = " + session.Port);
            session.Do("tap Connect");
            session.WaitFor("== SystemPage");

            // localhost is resolved, and the address kept is 127.0.0.1.
            Assert.Equal("127.0.0.1", session.Host.App.AppData.LoginViewModel.ServerIP);
        }

        [Fact]
        public void SavedServersAreListedAndPickingOneFillsTheAddress()
        {
            using var session = new Session("--lines", "2", "--name", "Plant A");
            session.FirstRun();
            session.Do("tap Server");
            // Before any connect the list is empty, and an alert says so.
            session.WaitFor("ALERT Servers: No servers saved yet.");
            session.Do("answer OK");

            session.Connect("SystemPage");
            session.Do("tap Disconnect");
            session.WaitFor("== LoginPage");
            // Wrong values are typed first, so the check below proves that picking the server
            // overwrote them.
            session.Do("type Server IP address = 10.1.1.1");
            session.Do("type Port = 1");

            session.Do("tap Server");
            // A saved server is listed as its name followed by address and port in brackets.
            string entry = "Plant A (127.0.0.1:" + session.Port + ")";
            session.WaitFor("SHEET Servers: [" + entry + "] Cancel");
            session.Do("pick " + entry);
            string screen = session.WaitFor("entry (Port): " + session.Port);
            Assert.Contains("entry (Server IP address): 127.0.0.1", screen);
        }

        [Fact]
        public void AfterAConnectTheAppReconnectsOnStartAndResumeButNotAfterDisconnect()
        {
            using var session = new Session("--lines", "2");
            session.FirstRun();
            session.Connect("SystemPage");

            // The successful connect is remembered, so the restart connects on its own.
            session.Restart();
            session.WaitFor("== SystemPage");

            // Resume on the login page connects too, once the server is back.
            session.Server.Stop();
            session.Restart();
            // Waiting until Busy is false makes sure the failed connect at start has ended before
            // the server comes back.
            Session.Eventually(() => !session.Host.App.AppData.LoginViewModel.Busy, "the failed connect at start");
            session.WaitFor("== LoginPage");
            session.Server.Start();
            // Sleep and then resume make the app try again, now with the server up.
            session.Do("sleep");
            session.Do("resume");
            session.WaitFor("== SystemPage");

            session.Do("tap Disconnect");
            session.WaitFor("== LoginPage");
            session.Restart();
            // After Disconnect, a restart does not reconnect; 1.5 s would give a reconnect time to
            // happen.
            session.Do("wait 1.5");
            Assert.StartsWith("== LoginPage", session.Screen);
        }

        [Fact]
        public void SettingsAreKeptAndTheNextConnectUsesThem()
        {
            using var session = new Session("--lines", "1");
            session.FirstRun();
            session.Do("tap settingsIcon");
            session.WaitFor("== SettingsPage");
            // All three settings are changed, then checked again after a restart.
            session.Do("pick Image compression = 40 %");
            session.Do("pick Frame rate = 2 Hz");
            session.Do("toggle Debug logging");
            session.Do("back");
            session.WaitFor("== LoginPage");

            session.Restart();
            session.Do("tap settingsIcon");
            string settings = session.WaitFor("== SettingsPage");
            Assert.Contains("picker (Image compression): 40 %", settings);
            Assert.Contains("picker (Frame rate): 2 Hz", settings);
            Assert.Contains("switch Debug logging: on", settings);
            session.Do("back");
            session.WaitFor("== LoginPage");

            session.Connect("LinePage");
            // The next image request carries the new compression.
            Session.Eventually(() => session.Server.Lines[0].LastImageCompression == 40, "an image request with 40 %");
            // 2 Hz: the status is polled every 500 ms, not every 40 ms as at the default 25 Hz (the
            // median of six intervals, so one slow cycle does not count).
            var seen = new System.Collections.Generic.List<double>();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            int last = session.Server.Lines[0].StatusRequests;
            // The counter is sampled every 5 ms and the time of each change is recorded, until
            // seven changes give six intervals; taking longer than 60 s fails the test.
            while (seen.Count < 7)
            {
                Assert.True(clock.Elapsed.TotalSeconds < 60, "fewer than seven status polls in a minute");
                int now = session.Server.Lines[0].StatusRequests;
                if (now != last)
                    seen.Add(clock.Elapsed.TotalMilliseconds);
                last = now;
                System.Threading.Thread.Sleep(5);
            }
            // The differences between neighbouring times are sorted, and index 3 of the six is the
            // upper middle. Polls 500 ms apart give 500, inside 250 to 1500, while polls 40 ms
            // apart would fail.
            double[] intervals = seen.Zip(seen.Skip(1), (a, b) => b - a).OrderBy(d => d).ToArray();
            Assert.InRange(intervals[intervals.Length / 2], 250, 1500);
        }

        [Fact]
        public void InfoPageShowsTheVersionAndOpensThePrivacyLink()
        {
            using var session = new Session("--lines", "1");
            session.FirstRun();
            session.Do("tap infoIcon");
            // The expected version comes from the same helpers the app uses, so the check holds
            // for any version number.
            session.WaitFor("label [versionLabel]: Version " + session.Host.App.HelpersInterface.GetVersionNumber());
            session.Do("tap privacyLabel");
            // Tapping the privacy label asks the platform to open a link, which the host prints;
            // only the https start is checked.
            session.WaitFor("open uri: https://");
        }
    }
}

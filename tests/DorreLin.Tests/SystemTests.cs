/*
 * Runs the app against a three-line server set up by Overview and checks the system overview. It
 * covers tile and status colours, the map view, opening a line, acknowledging alarms, status
 * details, disconnecting, letting go of the page, recovery after the server is lost, and sleep and
 * resume. Tests change the server's line state directly under a lock on the line object, or stop
 * and restart the server, then wait on the screen text until the app's next poll shows the change.
 * When the screen does not show app state, such as the current line or whether polling runs, the
 * tests read it straight from the app.
 */
using System.Linq;
using Xunit;

namespace DorreLin.Tests
{
    /// <summary>
    /// The system overview with three lines: line 1 in main alarm, line 2 with a camera fault and
    /// the application's power supply fault.
    /// </summary>
    public class SystemTests
    {
        static Session Overview()
        {
            var session = new Session("--lines", "3", "--alarm", "1", "--error", "2");
            session.FirstRun();
            session.Connect("SystemPage");
            session.WaitFor("tile: Line 3 (ok)");
            return session;
        }

        [Fact]
        public void OverviewShowsEachLineColouredByItsStateAndFollowsTheServer()
        {
            using Session session = Overview();
            // The server gives each line its own image width, 320, 336 and 352, so the sizes show
            // which image reached which tile.
            string screen = session.WaitFor("tile: Line 1 (mainAlarm) image 320x240");
            Assert.Contains("tile: Line 2 (error) image 336x240", screen);
            Assert.Contains("tile: Line 3 (ok) image 352x240", screen);
            Assert.Contains("status [systemStatusLabel]: System: Error (error)", screen);
            Assert.Contains("status [alarmStatusLabel]: Main alarm (mainAlarm)", screen);

            // The lock guards the server's line object while the alarm is changed. The tile
            // changes only after the app polls again.
            lock (session.Server.Lines[2])
                session.Server.Lines[2].LineAlarm = 1;
            session.WaitFor("tile: Line 3 (preAlarm)");
        }

        [Fact]
        public void SwipingUpShowsTheMapAndLeftAndRightChangeItWrapping()
        {
            using Session session = Overview();
            session.Do("swipe up");
            session.WaitFor("image [imageMap]: 640x480");
            // After swiping up, the bar marks the second of its two positions.
            Assert.Contains("swipe bar: ○●", session.Screen);
            session.Do("swipe left");
            session.WaitFor("image [imageMap]: 672x480");
            session.Do("swipe left");
            // There are two maps, so a second swipe left wraps back to the first, and a swipe
            // right from the first wraps to the second.
            session.WaitFor("image [imageMap]: 640x480");
            session.Do("swipe right");
            session.WaitFor("image [imageMap]: 672x480");
            session.Do("swipe down");
            session.WaitFor("tile: Line 1");
        }

        [Fact]
        public void TappingATileByFrameOrNameOpensThatLine()
        {
            using Session session = Overview();
            session.Do("tap Line 2");
            session.WaitFor("== LinePage");
            session.WaitFor("status [cameraStatusLabel]: Camera: Error (error)");
            Assert.False(session.Host.App.AppData.SystemViewModel.RotateLines);
            Assert.Equal(1, session.Host.App.AppData.SystemViewModel.CurrentLine);

            session.Do("back");
            session.WaitFor("== SystemPage");
            Assert.True(session.Host.App.AppData.SystemViewModel.RotateLines);
        }

        [Fact]
        public void AcknowledgingOnTheOverviewResetsTheAlarmsOfAllLines()
        {
            using Session session = Overview();
            session.Do("tap alarmStatusLabel");
            session.WaitFor("ALERT Acknowledge alarm: Acknowledge the alarms of all lines? [Yes | No]");
            session.Do("answer Yes");
            // Each server line must receive exactly one reset, so a repeated send would fail the
            // equality.
            Session.Eventually(() => session.Server.Lines.All(line => line.ResetAlarmCount == 1), "a reset on every line");
            session.WaitFor("status [alarmStatusLabel]: No alarm (ok)");
            session.WaitFor("tile: Line 1 (ok)");
        }

        [Fact]
        public void StatusDetailsListTheFailedPartsOfEveryLineOrAreCancelled()
        {
            using Session session = Overview();
            session.Do("tap systemStatusLabel");
            string screen = session.WaitFor("ALERT Error:");
            Assert.Contains("Line 2: Uninterruptible power supply, Camera temperature", screen);
            Assert.Contains("Line 3: Uninterruptible power supply", screen);
            // The list is complete when the alert shows, with no busy placeholder in it.
            Assert.DoesNotContain("busy", screen);
            session.Do("answer OK");

            // Without a connection the query cannot finish.
            session.Server.Stop();
            session.WaitFor("status [systemStatusLabel]: Connection error");
            // The query is started through the view model flag instead of a tap, with the server
            // already gone.
            session.Host.App.AppData.SystemViewModel.GetStatusInfo = true;
            Session.Eventually(() => !session.Host.App.AppData.SystemViewModel.StatusIsRunning, "the query cancelled");
            // A cancelled query shows no alert.
            Assert.DoesNotContain("ALERT", session.Screen);
        }

        [Fact]
        public void DisconnectClosesTheConnectionsAndStopsTheAutomaticReconnect()
        {
            using Session session = Overview();
            session.Do("tap Disconnect");
            session.WaitFor("== LoginPage");
            Session.Eventually(() => !session.Host.App.GetIsClientRunning(), "polling stopped");
            // The lines are cleared once every connection is closed, after polling has stopped.
            Session.Eventually(() => session.Host.App.AppData.SystemViewModel.Lines.Count == 0, "the lines cleared");

            session.Restart();
            session.Do("wait 1");
            // After the restart and the wait step the app is still on the login page, so a
            // disconnect is remembered and no automatic reconnect follows.
            Assert.StartsWith("== LoginPage", session.Screen);
        }

        [Fact]
        public void DisconnectWhileTheServerIsLostClosesTheLinesToo()
        {
            using Session session = Overview();
            // There is one connection per line. StopApp ends only the server's own port, so these
            // stay open.
            Assert.Equal(3, session.Server.LineConnections);
            session.Server.StopApp();
            // The map is what the app asks the server's own port for.
            session.Do("swipe up");
            session.WaitFor("status [systemStatusLabel]: Connection error");
            session.Do("tap Disconnect");
            session.WaitFor("== LoginPage");
            // Disconnect also closes the line connections, even though the server's own port was
            // already lost.
            Session.Eventually(() => session.Server.LineConnections == 0, "the line connections closed");
        }

        /// <summary>
        /// The shown page, held only weakly once this returns.
        /// </summary>
        static System.WeakReference Shown(Session session) => new System.WeakReference(session.Host.CurrentPage);

        [Fact]
        public void AnOverviewThatWasLeftIsLetGo()
        {
            using Session session = Overview();
            // The reference is taken through Shown, so no strong reference stays in this method's
            // frame.
            System.WeakReference left = Shown(session);
            session.Do("tap Disconnect");
            session.WaitFor("== LoginPage");
            Session.Eventually(() =>
            {
                // Collection is retried inside Eventually, because the page can be collected only
                // once the app has dropped it after the login page shows.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                return !left.IsAlive;
            }, "the overview let go");
        }

        [Fact]
        public void AfterAConnectionLossTheDataComesBackWithoutANewLogin()
        {
            using Session session = Overview();
            session.Server.Stop();
            string screen = session.WaitFor("status [systemStatusLabel]: Connection error (error)");
            // Each tile also switches to the connection error state.
            session.WaitFor("tile: Connection error (error)");

            session.Server.Start();
            // Server.Start reopens the same ports, and the app must come back with no login step
            // in between. The 20-second limit, twice the default, gives the reconnect and reload
            // time.
            session.WaitFor("status [systemStatusLabel]: System: Error (error)", 20);
            session.WaitFor(s => s.Contains("tile: Line 1 (mainAlarm)") && s.Contains("tile: Line 3 (ok)"), "the tiles back", 20);
        }

        [Fact]
        public void SleepStopsPollingAndResumeReconnectsTheShownPage()
        {
            using Session session = Overview();
            session.Do("sleep");
            Session.Eventually(() => !session.Host.App.GetIsClientRunning(), "polling stopped");
            // Status requests are counted on the server's first line; the same count after the
            // wait step shows that polling stayed stopped.
            int polls = session.Server.Lines[0].StatusRequests;
            session.Do("wait 1");
            Assert.Equal(polls, session.Server.Lines[0].StatusRequests);

            lock (session.Server.Lines[0])
                session.Server.Lines[0].LineAlarm = 0;
            session.Do("resume");
            session.WaitFor("tile: Line 1 (ok)");
            // Resume reconnects the overview in place rather than returning to the login page.
            Assert.StartsWith("== SystemPage", session.Screen);
        }
    }
}

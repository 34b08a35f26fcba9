using Xunit;

namespace DorreLin.Tests
{
    /// <summary>
    /// The line page: its status, views, and the commands it sends to the line.
    /// </summary>
    public class LineTests
    {
        /// <summary>
        /// Runs the first-run panel and connects expecting the line page, which a server with one
        /// line opens directly. It then waits for the mode label, so every caller starts with the
        /// status column drawn.
        /// </summary>
        static Session OneLine(params string[] serverArgs)
        {
            var session = new Session(serverArgs);
            session.FirstRun();
            session.Connect("LinePage");
            session.WaitFor("status [operationModeLabel]:");
            return session;
        }

        static void ToManual(Session session)
        {
            // Tapping the mode label asks before switching. Once the question is answered, manual
            // mode taken by this app reads "Manual (app)" with the error mark.
            session.Do("tap operationModeLabel");
            session.WaitFor("ALERT Operation mode: Switch to manual mode? [Yes | No]");
            session.Do("answer Yes");
            session.WaitFor("status [operationModeLabel]: Manual (app) (error)");
        }

        [Fact]
        public void LineStatusShowsSystemModeCameraAlarmHeadSectorAndTitle()
        {
            using Session session = OneLine("--lines", "1");
            // The title bar reads "L1 Sector" and a letter. The wait returns the whole screen,
            // which the checks below search.
            string screen = session.WaitFor("status [statusTitleBar]: L1 Sector ");
            Assert.Contains("status [systemStatusLabel]: System: OK (ok)", screen);
            Assert.Contains("status [operationModeLabel]: Automatic (ok)", screen);
            Assert.Contains("status [cameraStatusLabel]: Camera: OK (ok)", screen);
            Assert.Contains("status [alarmStatusLabel]: No alarm (ok)", screen);
            // The expected angle is formatted with the current culture, so it matches a point or a
            // comma: 0.0 gives "0.0°/0.0°" or "0,0°/0,0°".
            Assert.Contains("status [snkStatusLabel]: Swivel head: " + string.Format("{0:F1}°/{0:F1}°", 0.0) + " (ok)", screen);
            int sector = session.Server.Lines[0].SectorIndex;
            Assert.Matches(@"status \[tourPositionLabel\]: Sector: \d", screen);
            // In automatic mode the sector's state reads "Checking", with the darkSecondaryBG
            // style.
            Assert.Matches(@"L1 Sector [A-D]: Checking \(darkSecondaryBG\)", screen);
            Assert.Contains("label: FDS Server", screen);

            ToManual(session);
            // After the switch the title adds the remaining manual time. The pattern accepts 4:50
            // to 4:59, so the text must be seen within that window.
            session.WaitFor(s => System.Text.RegularExpressions.Regex.IsMatch(s, @"statusTitleBar\]: L1 Sector [A-D]: Manual mode \(app\) \[4:5\d\]"), "the remaining manual time");
        }

        [Fact]
        public void SwipesGoThroughLiveVisualPanoramaAndMapAndChangeLineAndMap()
        {
            using var session = new Session("--lines", "2", "--viscam", "1");
            session.Server.Lines[1].WithSNK = false;
            session.FirstRun();
            session.Connect("SystemPage");
            session.Do("tap Line 1");
            session.WaitFor("image [imageLive]: 320x240");
            // Four dots with the first filled: the live image is the first of four views.
            Assert.Contains("swipe bar: ●○○○", session.Screen);
            Assert.Contains("label: IR live image", session.Screen);
            Assert.Contains("label: Line 1", session.Screen);

            // Swiping up steps through live, visual, panorama and map, and each view is recognised
            // by its image name and size.
            session.Do("swipe up");
            session.WaitFor("image [imageVisCam]: 400x300");
            session.Do("swipe up");
            session.WaitFor("image [imagePanorama]: 960x240");
            session.Do("swipe up");
            string map = session.WaitFor("image [imageMap]: 640x480");
            Assert.Contains("swipe bar: ○○○●", map);
            Assert.Contains("label: Map 1", map);
            Assert.Contains("label: FDS Server", map);
            // On the map view, right moves to the next map, not to another line.
            session.Do("swipe right");
            session.WaitFor("label: Map 2");
            // Swiping up from the last view wraps to the live image.
            session.Do("swipe up");
            session.WaitFor("image [imageLive]: 320x240");

            // Left and right change the line, wrapping; the swivel head shows on the line that has one.
            Assert.Contains("snkStatusLabel", session.Screen);
            session.Do("swipe left");
            session.WaitFor("image [imageLive]: 336x240");
            Assert.Contains("label: Line 2", session.Screen);
            Assert.DoesNotContain("snkStatusLabel", session.Screen);
            session.Do("swipe left");
            session.WaitFor("image [imageLive]: 320x240");
            Assert.Contains("snkStatusLabel", session.Screen);

            // A double tap hides the status column, the next one shows it.
            session.Do("doubletap imageLive");
            session.WaitFor(s => !s.Contains("status [operationModeLabel]"), "the status hidden");
            session.Do("doubletap imageLive");
            session.WaitFor("status [operationModeLabel]");
        }

        [Fact]
        public void WithoutPanoramaTheSectorViewsAskForTheirOwnLinesSector()
        {
            using var session = new Session("--lines", "2", "--no-panorama", "1", "--no-panorama", "2", "--viscam", "2");
            session.FirstRun();
            session.Connect("SystemPage");
            session.Do("tap Line 2");
            session.WaitFor("image [imageLive]: 336x240");
            session.Do("swipe up");
            session.WaitFor("image [imageVisCam]");
            session.Do("swipe up");
            session.WaitFor("label: Sector L2 Sector A");
            // Left moves to the next sector, A to B. The server counts sectors from zero, so B is
            // request 1.
            session.Do("swipe left");
            session.WaitFor("image [sectorImageIR]: 260x180");
            Assert.Contains("label: Sector L2 Sector B", session.Screen);
            Session.Eventually(() => session.Server.Lines[1].LastSectorRequest == 1, "line 2's sector 2 requested");
            // Right goes back and wraps: B to A, then A to D.
            session.Do("swipe right");
            session.Do("swipe right");
            session.WaitFor("label: Sector L2 Sector D");
            // Swiping up from the IR sector shows the visual image of the same sector, D.
            session.Do("swipe up");
            session.WaitFor("label: Visual sector L2 Sector D");
            session.WaitFor("image [sectorImageVisCam]: 300x180");
        }

        [Fact]
        public void ModeGoesToManualAndBackAndIsBlockedForOtherClientsAndSetup()
        {
            using var session = new Session("--lines", "3", "--other-manual", "2", "--setup", "3");
            session.FirstRun();
            session.Connect("SystemPage");
            session.Do("tap Line 1");
            session.WaitFor("status [operationModeLabel]: Automatic (ok)");

            ToManual(session);
            // The server keeps mode 2 for manual and 0 for automatic.
            Assert.Equal(2, session.Server.Lines[0].Mode);
            session.Do("tap operationModeLabel");
            session.WaitFor("ALERT Operation mode: Switch to automatic mode? [Yes | No]");
            session.Do("answer Yes");
            session.WaitFor("status [operationModeLabel]: Automatic (ok)");
            Assert.Equal(0, session.Server.Lines[0].Mode);

            session.Do("swipe left");
            session.WaitFor("label: Line 2");
            session.WaitFor("status [operationModeLabel]: Manual (app) (error)");
            session.Do("tap operationModeLabel");
            // Manual mode held by another client brings a toast instead of the question.
            session.WaitFor("toast: Mode change blocked / Manual mode is held by another client.");

            session.Do("swipe left");
            session.WaitFor("status [operationModeLabel]: Setup (error)");
            session.Do("tap operationModeLabel");
            session.WaitFor("toast: Mode change blocked / The line is in setup mode.");
        }

        [Fact]
        public void DraggingOnTheLiveImageTurnsTheSwivelHeadUntilReleased()
        {
            using Session session = OneLine("--lines", "1");
            ToManual(session);
            session.Do("drag right");
            Session.Eventually(() => session.Server.Lines[0].SNKCmd == 3, "pan right sent");
            // While the drag is held, the server gets command 3, pan right, and the shown angle
            // moves away from 0.0.
            session.WaitFor("arrows: right");
            session.WaitFor(s => s.Contains("Swivel head: ") && !s.Contains("Swivel head: " + string.Format("{0:F1}°", 0.0)), "the head turned");
            session.Do("release");
            // Release sends command 0, the stop; by then the pan angle is above zero.
            Session.Eventually(() => session.Server.Lines[0].SNKCmd == 0, "stop sent");
            double pan = session.Server.Lines[0].Pan;
            Assert.True(pan > 0);
            // Half a second separates the release from the next drag, which reaches the server as
            // command 8, up-left.
            session.Do("wait 0.5");
            session.Do("drag left-up");
            Session.Eventually(() => session.Server.Lines[0].SNKCmd == 8, "up left sent");
        }

        [Fact]
        public void PickingASectorSetsTheTourPosition()
        {
            using Session session = OneLine("--lines", "1");
            ToManual(session);
            session.Do("tap tourPositionLabel");
            // The sheet lists the line's four sectors and a Cancel.
            session.WaitFor("SHEET Set tour position: [L1 Sector A | L1 Sector B | L1 Sector C | L1 Sector D] Cancel");
            session.Do("pick L1 Sector C");
            // Sector C is index 2 on the server, while the label counts from one, so it shows 3.
            Session.Eventually(() => session.Server.Lines[0].SectorIndex == 2, "sector 3 set");
            session.WaitFor("status [tourPositionLabel]: Sector: 3");
        }

        [Fact]
        public void TappingThePanoramaSetsTheTourPositionThere()
        {
            using Session session = OneLine("--lines", "1");
            session.Do("swipe up");
            session.WaitFor("image [imagePanorama]: 960x240");

            // A double tap in automatic mode switches to manual first.
            session.Do("pandoubletap 0.1 0.5");
            session.WaitFor("toast: Tour position set to sector / L1 Sector A");
            // The double tap left the line in manual mode (2) as well as at sector A.
            Assert.Equal(2, session.Server.Lines[0].Mode);
            Assert.Equal(0, session.Server.Lines[0].SectorIndex);
            // After the position is set the page shows the live image again, so the panorama has
            // to be swiped to anew.
            session.WaitFor("image [imageLive]");

            session.WaitFor("status [operationModeLabel]: Manual (app)");
            session.Do("swipe up");
            session.WaitFor("image [imagePanorama]");
            // Now that the line is in manual mode, a single tap is enough.
            session.Do("pantap 0.9 0.5");
            session.WaitFor("toast: Tour position set to sector / L1 Sector D");
            Assert.Equal(3, session.Server.Lines[0].SectorIndex);
        }

        [Fact]
        public void AUserOfLevel1AcknowledgesTheLinesMainAlarm()
        {
            using Session session = OneLine("--lines", "1", "--alarm", "1");
            session.WaitFor("status [alarmStatusLabel]: Main alarm (mainAlarm)");
            session.Do("tap alarmStatusLabel");
            session.WaitFor("ALERT Acknowledge alarm: Acknowledge the alarm of this line? [Yes | No]");
            session.Do("answer Yes");
            session.WaitFor("status [alarmStatusLabel]: No alarm (ok)");
            // The acknowledgement reaches the server as exactly one alarm reset.
            Assert.Equal(1, session.Server.Lines[0].ResetAlarmCount);
        }

        [Fact]
        public void AUserOfAnotherLevelCannotAcknowledge()
        {
            using Session session = OneLine("--lines", "1", "--alarm", "1", "--userlevel", "2");
            session.WaitFor("status [alarmStatusLabel]: Main alarm (mainAlarm)");
            session.Do("tap alarmStatusLabel");
            // Level 2 gets no question: half a second after the tap, no alert is on the screen.
            session.Do("wait 0.5");
            Assert.DoesNotContain("ALERT", session.Screen);
        }
    }
}

/*
 * Drives the app through a Session, typing steps and pushing messages, and checks the notification
 * badge, the notification page, the list kept across a restart, the push switch and the token the
 * server records. Each test starts its own server and app with a fresh settings file and runs
 * FirstRun first, because the login page appears only after the first-run panel is filled. Checks
 * read the rendered screen text through WaitFor, which polls until the text appears. Where the
 * screen shows nothing, they read app or server state directly.
 */
using System.Linq;
using DorreLin.Host;
using Xunit;

namespace DorreLin.Tests
{
    /// <summary>
    /// Push messages while the app runs, the notification page, and the push token on the
    /// server.
    /// </summary>
    public class NotificationTests
    {
        [Fact]
        public void AMessageGoesFirstInTheListAndRaisesTheBadgeOnEveryPage()
        {
            // With two lines the connect below ends on the system overview rather than on a line
            // page.
            using var session = new Session("--lines", "2");
            session.FirstRun();
            session.Do("push Kiln 1 | Main alarm in sector B");
            session.Do("push Kiln 2 | Pre-alarm");
            session.WaitFor("badge [notificationIcon]: 2");
            // The newest message, Kiln 2, must be at the head of the list, read straight from the
            // view model rather than from the screen.
            Assert.Equal("Kiln 2", session.Host.App.AppData.NotificationViewModel.NotificationItems.First().Title);

            session.Connect("SystemPage");
            // The count carries over to the overview after connecting and stays 2.
            session.WaitFor("badge [notificationIcon]: 2");
            session.Do("tap Line 1");
            session.WaitFor("== LinePage");
            // A push while the line page shows raises the same count to 3, so the badge follows
            // messages on every page.
            session.Do("push Kiln 1 | Alarm acknowledged");
            session.WaitFor("badge [notificationIcon]: 3");
        }

        [Fact]
        public void TheNotificationPageListsDeletesAndClearsTheBadge()
        {
            using var session = new Session("--lines", "1");
            session.FirstRun();
            session.Do("push First | One");
            session.Do("push Second | Two");
            session.WaitFor("badge [notificationIcon]: 2");

            session.Do("tap notificationIcon");
            string page = session.WaitFor("== NotificationPage");
            // Second was pushed last, so its label must come earlier in the screen text than
            // First.
            Assert.True(page.IndexOf("label: Second") < page.IndexOf("label: First"));
            Assert.Contains("label: Two", page);
            // Each item shows a timestamp of three numbers joined by slashes, a space and
            // hours:minutes; the pattern checks only that shape, not which number is the day or
            // month.
            Assert.Matches(@"label: \d+/\d+/\d+ \d+:\d+", page);
            Assert.DoesNotContain("No notifications", page);

            // Delete on the top item removes Second and leaves First.
            session.Do("tap Delete");
            session.WaitFor(s => !s.Contains("label: Second"), "the first item deleted");
            Assert.Contains("label: First", session.Screen);

            session.Do("tap Delete all");
            // Delete all asks first, and nothing is removed until Yes is answered.
            session.WaitFor("ALERT Delete notifications: Delete all notifications? [Yes | No]");
            session.Do("answer Yes");
            session.WaitFor(": No notifications");

            session.Do("back");
            // After going back the badge reads 0, because the list was emptied.
            session.WaitFor("badge [notificationIcon]: 0");
        }

        [Fact]
        public void ListAndBadgeOutliveARestart()
        {
            using var session = new Session("--lines", "1");
            session.FirstRun();
            session.Do("push Kept | Across a restart");
            session.WaitFor("badge [notificationIcon]: 1");
            // Restart stops the host and starts a new one on the same settings file, so the list
            // and count can only come from stored data.
            session.Restart();
            session.WaitFor("badge [notificationIcon]: 1");
            session.Do("tap notificationIcon");
            session.WaitFor("label: Across a restart");
        }

        [Fact]
        public void PushOnAndOffSendsTheTokenOrNoneAndANewTokenOnTheNextCycle()
        {
            using var session = new Session("--lines", "1");
            session.FirstRun();
            session.Connect("LinePage");
            // First run leaves push off, so the registration made on connect carries an empty
            // token.
            Assert.Equal("", session.Server.Registrations.Last().Token);
            session.Do("back");
            session.WaitFor("== LoginPage");
            // Leaving closes the connections after the login page shows: a connect before that
            // close has ended would be cancelled by it.
            Session.Eventually(() => session.Host.App.AppData.SystemViewModel.Lines.Count == 0, "the connections closed");

            session.Do("tap settingsIcon");
            session.WaitFor("== SettingsPage");
            session.Do("toggle Push notifications");
            session.WaitFor("switch: on");
            session.Do("back");
            session.WaitFor("== LoginPage");
            session.Connect("LinePage");
            // With the switch on, the next connect registers the token that the Session
            // constructor gave the host.
            Assert.Equal("host-token-1", session.Server.Registrations.Last().Token);
            // The switch also asked for a send on the first cycle. The app clears its send flag
            // once the server has answered a send: a new token before that is cleared with it.
            Session.Eventually(() => !session.Host.App.AppData.SystemViewModel.SendToken, "the app done with the send");

            // The host reports a new token while connected, and the app must send it without a new
            // login.
            session.Do("token host-token-2");
            Session.Eventually(() => session.Server.Registrations.Last().Token == "host-token-2", "the new token sent");
            Session.Eventually(() => !session.Host.App.AppData.SystemViewModel.SendToken, "the app done with the new token");

            // Turned off while connected, the server is told at once.
            session.Host.MainThread.Invoke(() => session.Host.App.AppData.NotificationViewModel.SubscribeToPushNotifications = false);
            // The push service is already off when Invoke returns, while the empty token reaches
            // the server only later.
            Assert.False(AppHost.Firebase.Active);
            Session.Eventually(() => session.Server.Registrations.Last().Token == "", "an empty token sent");
        }

        [Fact]
        public void TheSettingsSwitchTurnsPushOnAndAFailedActivationTurnsItOffAndSaysWhy()
        {
            using var session = new Session("--lines", "1");
            session.FirstRun();
            session.Do("tap settingsIcon");
            session.WaitFor("== SettingsPage");
            session.Do("toggle Push notifications");
            session.WaitFor("switch: on");
            // Turning the switch on activates the host's push service at once.
            Assert.True(AppHost.Firebase.Active);

            session.Do("toggle Push notifications");
            // Notifications are denied while the switch is off, so the next attempt to turn it on
            // fails.
            session.Do("notifications deny");
            session.Do("toggle Push notifications");
            string screen = session.WaitFor("ALERT Notifications: Notifications are not allowed for this app.");
            // The switch shows off again next to the alert, and the stored setting is false.
            Assert.Contains("switch: off", screen);
            Assert.False(session.Host.App.AppData.NotificationViewModel.SubscribeToPushNotifications);
        }

        [Fact]
        public void OpeningTheAppFromANotificationOpensTheNotificationPage()
        {
            using var session = new Session("--lines", "1");
            session.FirstRun();
            // The host opens the app as if from a tap on a notification, and the app must go
            // straight to the notification page.
            session.Do("opennotification");
            session.WaitFor("== NotificationPage");
        }
    }
}

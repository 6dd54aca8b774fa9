/*
 * Drives the game against the test server through network failures and checks what the server
 * recorded: message ids, socket ids, accounts and HTTP paths. Each test launches to the menu,
 * breaks the connection with breakConnection, then runs frames until the client has recovered or
 * logged out. ErrorReportTests sits in its own xUnit collection because errors logged by other
 * tests would spoil its count of reports.
 */
using System.Linq;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>The session rules the menu jobs rest on: accounts, numbering, acks, reconnects, error reports.</summary>
    public class NetworkTests : GameTest
    {
        [Fact]
        public void MessagesAreNumberedFromOneAndAMessageSentWhileBrokenArrivesOnceAfterTheReconnect()
        {
            LaunchToMenu();
            breakConnection();
            // The rename is sent while the connection is down; the assertions below show it was
            // neither lost nor sent twice once the reconnect succeeded.
            AccountController.ChangeDisplayName("Nick");
            RunUntil(() => Game.Account.DisplayName == "Nick", 40);

            var ids = Server.ReceivedMessages.Select(m => m.Id).ToList();
            // Ids must run 1, 2, 3 and on with no gap or repeat; for example, five messages must
            // carry exactly 1 to 5, so a resend after the reconnect would show up as a repeated
            // id.
            Assert.Equal(Enumerable.Range(1, ids.Count), ids);
            Assert.Single(Server.ReceivedMessages, m => m.M == "ac:cdn");
            // A single socket id means the reconnect resumed the same socket rather than opening a
            // new one.
            Assert.Single(Server.SocketIds);
            Assert.Contains(Server.HttpRequests, r => r.Path.EndsWith("/ping"));
        }

        [Fact]
        public void AReconnectRefusedOpensANewSocketAndReauthenticatesTheSameAccount()
        {
            LaunchToMenu();
            var account = Server.Accounts.Single();
            // With the server refusing the reconnect, the client has to open a second socket and
            // authenticate it again.
            Server.Settings.RefuseReco = true;

            breakConnection();
            // Waits both for the second socket and for the server to link it to an account,
            // because authentication comes after the connect.
            RunUntil(() => Server.SocketIds.Count == 2 && Server.AccountOfSocket(Server.SocketIds.Last()) != null, 40);
            Assert.Same(account, Server.AccountOfSocket(Server.SocketIds.Last()));
            // No second account exists: the new socket logs into the existing account instead of
            // creating another.
            Assert.Single(Server.Accounts);
        }

        [Fact]
        public void ASocketAuthenticationRefusedOnReconnectLogsOut()
        {
            Server.CreateAccount("Ann", "ann@example.org", "secret");
            LaunchForEmail();
            AccountController.Login("ann@example.org", "secret", (known, title, text) => true, () => { });
            RunUntil(() => Api.Socket.IsAuthenticated && Game.Account.DisplayName == "Ann");

            // With the server password changed, the saved credentials fail on the new socket, so
            // the client has to log out.
            Server.FindAccountByEmail("ann@example.org").Password = "changed";
            Server.Settings.RefuseReco = true;
            breakConnection();
            RunUntil(() => Game.Account.DisplayName == null, 40);
            // The logout also deletes the saved credentials.
            Assert.False(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("UserCredentials"));
        }

        [Fact]
        public void AGetRetriedOnErrorStopsOnceCancelled()
        {
            LaunchToMenu();
            var request = Api.GET<bool>("no-such-call", ok => { }, reiterateOnError: true);
            // Two requests on the server show that the failing GET is being retried before it is
            // cancelled.
            RunUntil(() => tries() == 2, 30);
            request.Cancel();
            float end = UnityEngine.Time.unscaledTime + 12; // over twice the 5 s between tries
            RunUntil(() => UnityEngine.Time.unscaledTime > end);
            Assert.Equal(2, tries());
        }

        /// <summary>
        /// GET calls are sent under /api/auth/, so only this test's failing call is counted.
        /// </summary>
        private int tries() { return Server.HttpRequests.Count(r => r.Path == "/api/auth/no-such-call"); }

        /// <summary>
        /// Sends Unity's pause and then resume message to every object two frames apart, which is
        /// how these tests drop and restore the connection.
        /// </summary>
        private void breakConnection()
        {
            Player.BroadcastToAll("OnApplicationPause", true);
            RunFrames(2);
            Player.BroadcastToAll("OnApplicationPause", false);
        }
    }

    /// <summary>
    /// Error reports are counted in statics for the life of the process (three a run), so this test
    /// runs before any other test can log an error.
    /// </summary>
    [Collection("1 Error reports of the process")]
    public class ErrorReportTests : GameTest
    {
        [Fact]
        public void AnErrorLogIsReportedAndReportsStopAtThreeARun()
        {
            LaunchToMenu();
            for (int i = 0; i < 5; i++)
            {
                UnityEngine.Debug.LogError("failure " + i);
                RunFrames(200); // reports are sent at least 3 s apart
            }
            // Five errors are logged but only three reports may go out; one more second of wall
            // time is then waited, so a late fourth report would still be counted.
            RunUntil(() => errorReports() >= 3);
            var settled = System.DateTime.UtcNow.AddSeconds(1);
            RunUntil(() => System.DateTime.UtcNow > settled);
            Assert.Equal(3, errorReports());
            // Bugsnag was notified for each of them.
            Assert.Equal(3, Server.HttpRequests.Count(r => r.Path == "/api/auth/error-report" && r.Body.Contains("\"bugsnag\":true")));
            // The first report carries the first error's message, so the run's very first error is
            // reported and not skipped.
            Assert.Contains("failure 0", Server.HttpRequests.First(r => r.Path == "/api/auth/error-report").Body);
            Assert.Contains(Bugsnag.StandInHandledLogs, l => l.Message == "failure 0" && l.Type == UnityEngine.LogType.Error);
        }

        private int errorReports() { return Server.HttpRequests.Count(r => r.Path == "/api/auth/error-report"); }
    }
}

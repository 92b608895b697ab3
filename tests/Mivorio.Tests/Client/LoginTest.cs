/*
 * Exercises the client login flow and the state MainContext keeps from what the server sends. Each
 * test opens a ClientSession and reads the shared G globals it fills. The first test logs in,
 * changes gold through the GM interface and logs in again to find the same uid and state. It then
 * logs in under a fresh DevIid and gets a new user. The others check that a refused connect leaves
 * no UserContext, and that an accepted or refused site unlock shows in gold, unlocked sites,
 * version and recorded events.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Akka.Interfaced;
using Akka.Interfaced.SlimSocket.Client;
using Domain;
using Xunit;

namespace Mivorio.Tests
{
    // The client's LoginProcessor and UserRef against the server stand-in, and MainContext applying
    // what the server pushes.
    [Collection("Client")]
    public class LoginTest
    {
        [Fact]
        public void LoginCreatesTheUserAndASecondLoginOfTheIidLoadsItWithItsState()
        {
            using (var session = new ClientSession(GmLevel.Developer))
            {
                // After the session's own login, the uid is nonzero and matches the server
                // config's, site 0 is unlocked from the start, and the channel is connected.
                var uid = G.MainContext.Uid;
                Assert.NotEqual(0, uid);
                Assert.Equal(uid, G.MainContext.UserServerConfig.Uid);
                Assert.True(G.UserContext.IsUnlockedSite(0));
                Assert.True(G.User.IsChannelConnected());
                Assert.Equal(GmLevel.Developer, G.MainContext.DefaultGmLevel);
                Assert.True(G.MainContext.MinRtt > 0);
                var registerTime = G.UserContext.User.RegisterTime;
                // Gold starts at 0, as the fresh user at the end shows, so the user now holds
                // exactly 700; the relogin below must load this user rather than create one.
                session.Send(G.MainContext.GmUser.IncGoldByGm(700));

                // Login returns a result whose Exception is null on success; the same iid gives
                // back the same uid and register time.
                Assert.Null(session.Login().Exception);
                Assert.Equal(uid, G.MainContext.Uid);
                Assert.Equal(registerTime, G.UserContext.User.RegisterTime);
                Assert.Equal(700, G.UserContext.User.Gold);

                // A new DevIid makes the next login a different identity, which gets its own uid
                // and zero gold.
                G.DevIid = Guid.NewGuid().ToString("N");
                Assert.Null(session.Login().Exception);
                Assert.NotEqual(uid, G.MainContext.Uid);
                Assert.Equal(0, G.UserContext.User.Gold);
            }
        }

        [Fact]
        public void LoginToAClosedPortFailsWithTheConnectError()
        {
            // Port 0 lets the OS pick a free loopback port, and stopping the listener at once
            // leaves an endpoint where nothing listens.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closed = (IPEndPoint)listener.LocalEndpoint;
            listener.Stop();

            // With login: false the session does not log in by itself, so the failed login below
            // is the only one and UserContext stays null.
            using (var session = new ClientSession(login: false))
            {
                var login = session.Login(closed);
                Assert.StartsWith("Connect error", login.Exception.Message);
                Assert.Null(G.UserContext);
            }
        }

        [Fact]
        public void UnlockSiteIsAppliedByMainContextWithItsEvents()
        {
            using (var session = new ClientSession())
            {
                // Gold is raised to cost + 1 so the unlock leaves exactly 1; a cost of 300 gives
                // 301, then 1, recorded as deltas +301 and -300.
                var cost = GameConst.Data.GetTownSiteUnlockCost(G.UserContext.User.Chapter, 2);
                // Recording starts before the GM grant, so the grant is the first GeGoldChanged
                // and the unlock's spend is the second.
                var gold = session.Record<GeGoldChanged>();
                var unlocked = session.Record<GeTownSiteUnlocked>();
                session.Send(G.MainContext.GmUser.IncGoldByGm(cost + 1));

                var unlock = session.Send(G.User.UnlockSite(2, G.UserContext.PlaySites[2].DataId));
                Assert.Null(unlock.Exception);
                Assert.Equal((int)ResultCode.Ok, unlock.Result);
                Assert.True(G.UserContext.IsUnlockedSite(2));
                Assert.Equal(1, G.UserContext.User.Gold);
                Assert.Equal(new[] { 2 }, unlocked.Select(e => e.SiteIndex));
                Assert.Equal(new[] { cost + 1, -cost }, gold.Select(e => e.Delta));
                Assert.Equal(UserContextChangeReason.UnlockSite, gold[1].Reason);
            }
        }

        [Fact]
        public void RefusedUnlockSiteArrivesAsAResultExceptionAndChangesNothing()
        {
            using (var session = new ClientSession())
            {
                // No gold is given, so the server refuses with NotEnoughGold; the unchanged
                // version and the empty event list show MainContext applied nothing.
                var version = G.UserContext.GetVersion();
                var gold = session.Record<GeGoldChanged>();

                var unlock = session.Send(G.User.UnlockSite(2, G.UserContext.PlaySites[2].DataId));
                Assert.Equal(ResultCode.NotEnoughGold, Assert.IsType<ResultException>(unlock.Exception).ResultCode);
                Assert.False(G.UserContext.IsUnlockedSite(2));
                Assert.Equal(0, G.UserContext.User.Gold);
                Assert.Equal(version, G.UserContext.GetVersion());
                Assert.Empty(gold);
            }
        }
    }
}

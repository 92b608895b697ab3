using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Akka.Interfaced;
using Akka.Interfaced.SlimSocket.Client;
using Akka.Interfaced.SlimSocket.Client.TcpChannel;
using Domain;
using Mivorio.Server;
using UnityEngine;
using Xunit;

namespace Mivorio.Tests
{
    // Client and server stand-in over loopback, through the Domain's generated proxies. The server
    // is started here on a free port with the client's game data.
    [Collection("UnityPlayer")]
    public class GameServerTest : IDisposable
    {
        private readonly GameServer _server;
        private readonly Communicator _communicator;
        private readonly Runner _runner;

        private class Runner : MonoBehaviour
        {
        }

        // The client's copy of the context, kept up to date the way MainContext does.
        private class UserContextCopy : IUserEventObserver
        {
            public TrackableUserContext Context;
            public readonly List<UserContextChangeReason> Reasons = new List<UserContextChangeReason>();

            public void UserContextChange(int version, TrackableUserContextTracker userContextTracker, UserContextChangeReason reason, int tag)
            {
                userContextTracker.ApplyTo(Context);
                Context.SetVersion(version);
                Reasons.Add(reason);
            }

            public void FunEventChange(List<TrackableFunEvent> added, List<TrackableFunEvent> modified, List<int> removed)
            {
            }

            public void Kicked(KickReason reason)
            {
            }
        }

        private class Session
        {
            public int Uid;
            public UserInitiatorRef Initiator;
            public Exception LoadException;
            public TrackableUserServerConfig Config;
            public UserContextCopy Observer = new UserContextCopy();
        }

        public GameServerTest()
        {
            Player.Reset();
            Player.RealTime = true;
            var root = AppContext.BaseDirectory;
            while (File.Exists(Path.Combine(root, "Mivorio.sln")) == false)
                root = Path.GetDirectoryName(root);
            _server = new GameServer(new GameServerSettings { GameDataPath = Path.Combine(root, "002_Mivorio", "Resources", "GameData") });
            _server.Start();

            _communicator = UnityCommunicatorFactory.Create();
            _communicator.ChannelFactory.PacketSerializer = PacketSerializer.CreatePacketSerializer<DomainProtobufSerializer>();
            _communicator.ChannelFactory.RegisterChannelType(new TcpClientChannelType { AddressTag = "UserLoginGateway", ConnectEndPoint = new IPEndPoint(IPAddress.Loopback, _server.Port) });
            _runner = new GameObject("Runner").AddComponent<Runner>();
        }

        public void Dispose()
        {
            foreach (var channel in _communicator.Channels.ToList())
                channel.Close();
            _server.Dispose();
            Player.RealTime = false;
            Player.Reset();
        }

        // Waits for the task the way the client does: a coroutine yields its WaitHandle.
        private T Wait<T>(T task) where T : Task
        {
            var resumed = false;
            _runner.StartCoroutine(WaitFor(task.WaitHandle, () => resumed = true));
            Assert.True(Player.RunUntil(() => resumed, 500, 0.01f));
            Assert.NotEqual(TaskStatus.WaitingForActivation, task.Status);
            return task;
        }

        private static IEnumerator WaitFor(object waitHandle, Action resumed)
        {
            yield return waitHandle;
            resumed();
        }

        // Login, then Load, and Create when the user does not exist.
        private Session Login(string iid)
        {
            var session = new Session();
            var channel = _communicator.CreateByName("Tcp");
            Assert.Null(Wait(channel.ConnectAsync()).Exception);
            var login = Wait(channel.CreateRef<UserLoginRef>().Login(iid));
            session.Uid = login.Result.Item1;
            session.Initiator = (UserInitiatorRef)login.Result.Item2;
            Assert.True(session.Initiator.IsChannelConnected());

            var observer = _communicator.ObserverRegistry.Create<IUserEventObserver>(session.Observer);
            var user = Wait(session.Initiator.Load(observer));
            session.LoadException = user.Exception;
            if (user.Exception != null)
                user = Wait(session.Initiator.Create(observer));
            session.Config = user.Result.Item1;
            session.Observer.Context = user.Result.Item2;
            return session;
        }

        [Fact]
        public void LoginCreatesTheUserOnceAndLoadsItAgain()
        {
            var first = Login("device-1");
            Assert.Equal(ResultCode.UserNotExist, ((ResultException)first.LoadException).ResultCode);
            Assert.Equal(first.Uid, first.Config.Uid);
            Assert.True(first.Observer.Context.IsUnlockedSite(0));

            var second = Login("device-1");
            Assert.Null(second.LoadException);
            Assert.Equal(first.Uid, second.Uid);
            Assert.Equal(first.Observer.Context.User.RegisterTime, second.Observer.Context.User.RegisterTime);
            Assert.Equal(first.Observer.Context.PlaySites.Count, second.Observer.Context.PlaySites.Count);

            Assert.NotEqual(first.Uid, Login("device-2").Uid);
        }

        [Fact]
        public void UnlockSiteChangeReachesTheObserverAndMatchesTheServer()
        {
            var session = Login("device-3");
            var context = session.Observer.Context;
            var cost = GameConst.Data.GetTownSiteUnlockCost(context.User.Chapter, 2);
            Wait(session.Initiator.Cast<GmUserRef>().IncGoldByGm(cost * 2));
            var unlock = Wait(session.Initiator.Cast<UserRef>().UnlockSite(2, context.PlaySites[2].DataId));

            Assert.Null(unlock.Exception);
            Assert.Equal((int)ResultCode.Ok, unlock.Result);
            Assert.Equal(new[] { UserContextChangeReason.IncGoldByGm, UserContextChangeReason.UnlockSite }, session.Observer.Reasons);
            Assert.True(context.IsUnlockedSite(2));
            Assert.Equal(cost, context.User.Gold);

            var server = Login("device-3").Observer.Context;
            Assert.True(server.IsUnlockedSite(2));
            Assert.Equal(server.User.Gold, context.User.Gold);
        }

        [Fact]
        public void RefusedRequestArrivesWithItsCodeAndChangesNothing()
        {
            var session = Login("device-4");
            var unlock = Wait(session.Initiator.Cast<UserRef>().UnlockSite(2, session.Observer.Context.PlaySites[2].DataId));

            Assert.Equal(ResultCode.NotEnoughGold, ((ResultException)unlock.Exception).ResultCode);
            Assert.Empty(session.Observer.Reasons);
            Assert.False(Login("device-4").Observer.Context.IsUnlockedSite(2));
        }
    }
}

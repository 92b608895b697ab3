/*
 * Logs the user into the game server and fills the global main context. Login starts
 * LoginCoroutine on the owner and returns a completion source, which the coroutine later resolves
 * or faults. The coroutine connects a TCP channel to the login gateway and logs in with the given
 * id. It switches to the user initiator's own channel when needed, then loads or creates the user.
 * It stores the references in G and G.MainContext, sets analytics and a close handler, then
 * queries permissions and syncs the clock before completing. Every failure path faults the task
 * with a wrapped exception and stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Akka.Interfaced;
using Akka.Interfaced.SlimSocket.Client;
using UnityEngine;
using Domain;

namespace Mivorio
{
    public static class LoginProcessor
    {
        /// <summary>
        /// The returned task completes with true only after the whole sequence, including clock
        /// sync. Failures arrive as exceptions on it, not as false.
        /// </summary>
        public static Task Login(MonoBehaviour owner, IPEndPoint endPoint, string iid,
            Action<string> progressReport)
        {
            var tcs = new UnitySlimTaskCompletionSource<bool>();
            tcs.Owner = owner;

            owner.StartCoroutine(LoginCoroutine(endPoint, iid, tcs, progressReport));
            return tcs;
        }

        /// <summary>
        /// progressReport is optional; each stage label is sent only when it is non-null.
        /// </summary>
        private static IEnumerator LoginCoroutine(IPEndPoint endPoint,
            string iid, ISlimTaskCompletionSource<bool> tcs, Action<string> progressReport)
        {
            if (progressReport != null)
                progressReport("Connect");

            var communicator = UnityCommunicatorFactory.Create();

            var channelFactory = communicator.ChannelFactory;
            // Logging, protobuf packet serialization and both channel types are set on this
            // factory before any channel is created from it.
            channelFactory.CreateChannelLogger = () => Common.Logging.LogManager.GetLogger("Channel");
            channelFactory.PacketSerializer = PacketSerializer.CreatePacketSerializer<DomainProtobufSerializer>();
            var tcpChannelType = new Akka.Interfaced.SlimSocket.Client.TcpChannel.TcpClientChannelType()
            {
                AddressTag = "UserLoginGateway",
                ConnectEndPoint = endPoint
            };
            channelFactory.RegisterChannelType(tcpChannelType);

            // A session channel type for the same endpoint is registered with its timeouts: 300 s
            // offline, 5 s rebind, and a 10 s alive-check interval. Only the TCP type is created
            // by name in this method.
            var sessionChannelType = new Akka.Interfaced.SlimSocket.Client.SessionChannel.SessionClientChannelType
            {
                AddressTag = "UserGateway",
                ConnectEndPoint = endPoint,
                SessionSettings = new Akka.Interfaced.SlimSocket.Client.SessionChannel.SessionSettings
                {
                    OfflineTimeout = TimeSpan.FromSeconds(300),
                    RebindTimeout = TimeSpan.FromSeconds(5),
                    RebindCoolTimeTimeout = TimeSpan.FromSeconds(5),
                    TimeWaitTimeout = TimeSpan.FromSeconds(1),
                    AliveCheckInterval = TimeSpan.FromSeconds(10),
                    AliveCheckWaitInterval = TimeSpan.FromSeconds(5),
                }
            };
            channelFactory.RegisterChannelType(sessionChannelType);

            IChannel channel = communicator.CreateByName(tcpChannelType.Name);
            Task<bool> connectTask = channel.ConnectAsync();
            // Yielding the WaitHandle suspends the coroutine until the task finishes. Its
            // Exception is checked before Result is touched.
            yield return connectTask.WaitHandle;
            if (connectTask.Exception != null)
            {
                tcs.TrySetException(new Exception("Connect error\n" + connectTask.Exception, connectTask.Exception));
                yield break;
            }

            if (progressReport != null)
                progressReport("Login");
            var userLogin = channel.CreateRef<UserLoginRef>();
            // The reply carries the uid and the initiator reference used for every later user
            // call.
            Task<Tuple<int, IUserInitiator>> userLoginTask = userLogin.Login(iid);
            yield return userLoginTask.WaitHandle;
            if (userLoginTask.Exception != null)
            {
                channel.Close();

                tcs.TrySetException(
                    new Exception("Login Failed\n" + userLoginTask.Exception, userLoginTask.Exception));
                yield break;
            }

            if (progressReport != null)
                progressReport("Query User");
            int uid = userLoginTask.Result.Item1;
            UserInitiatorRef userInitiator = userLoginTask.Result.Item2 as UserInitiatorRef;

            // When the initiator is not connected over the current channel, the login channel is
            // closed and the initiator's own channel is connected. Its RequestWaiter then becomes
            // the channel the close handler watches. If that connect fails, the login channel is
            // already closed.
            if (!userInitiator.IsChannelConnected())
            {
                channel.Close();
                Task<bool> connectTask2 = userInitiator.ConnectChannelAsync();
                yield return connectTask2.WaitHandle;
                if (connectTask2.Exception != null)
                {
                    tcs.TrySetException(
                        new Exception("Connect to UserInitiator failed\n" + connectTask2.Exception,
                            connectTask2.Exception));
                    yield break;
                }

                channel = userInitiator.RequestWaiter as IChannel;
            }

            TrackableUserServerConfig userServerConfig;
            TrackableUserContext userContext;
            bool isUserCreated = false;

            // The observer is registered before Load so it can be passed to the server. Both
            // failure paths below remove it from the registry again.
            IUserEventObserver userEventObserver = communicator.ObserverRegistry.Create<IUserEventObserver>(G.MainContext);
            Task<Tuple<TrackableUserServerConfig, TrackableUserContext>> loadUserTask = userInitiator.Load(userEventObserver);
            yield return loadUserTask.WaitHandle;
            if (loadUserTask.Exception != null)
            {
                // Only UserNotExist leads to Create with the same observer; any other load error
                // fails the login. isUserCreated marks the new-user path.
                if (loadUserTask.Exception is ResultException &&
                    ((ResultException)loadUserTask.Exception).ResultCode == ResultCode.UserNotExist)
                {
                    Task<Tuple<TrackableUserServerConfig, TrackableUserContext>> createUserTask =
                        userInitiator.Create(userEventObserver);
                    yield return createUserTask.WaitHandle;
                    if (createUserTask.Exception != null)
                    {
                        tcs.TrySetException(
                            new Exception("CreateUser error\n" + createUserTask.Exception, createUserTask.Exception));
                        communicator.ObserverRegistry.Remove(userEventObserver);
                        yield break;
                    }

                    userServerConfig = createUserTask.Result.Item1;
                    userContext = createUserTask.Result.Item2;
                    isUserCreated = true;
                }
                else
                {
                    tcs.TrySetException(new Exception("LoadUser error\n" + loadUserTask.Exception,
                        loadUserTask.Exception));
                    communicator.ObserverRegistry.Remove(userEventObserver);
                    yield break;
                }
            }
            else
            {
                userServerConfig = loadUserTask.Result.Item1;
                userContext = loadUserTask.Result.Item2;
            }

            UserRef user = userInitiator.Cast<UserRef>();
            GmUserRef gmUser = userInitiator.Cast<GmUserRef>();
            SocialBindingRef socialBinding = userInitiator.Cast<SocialBindingRef>();
            // Globals are written only after a user was loaded or created, so a failed login
            // leaves them as they were. RefreshValues runs after UserContext is assigned.
            G.Communicator = communicator;
            G.MainContext.Uid = uid;
            G.MainContext.UserServerConfig = userServerConfig;
            G.MainContext.UserContext = userContext;
            G.MainContext.UserContext.Calculator.RefreshValues();
            G.MainContext.User = user;
            G.MainContext.GmUser = gmUser;
            G.MainContext.SocialBinding = socialBinding;
            
            Debug.LogFormat("pelvarelEsManager set useEventTrack (live={0})", G.IsLive);
            // Event tracking is enabled only for the live environment. A newly created user also
            // has its starting gem and purchase totals tracked once.
            G.PelvarelEsManager.IsUseEventTrack = G.IsLive;
            G.PelvarelEsManager.SetUserId(uid.ToString());
            if (isUserCreated == true)
            {
                G.PelvarelEsManager.TrackGemUse(userContext.User.TotalGemUse);
                G.PelvarelEsManager.TrackGemAmount(userContext.User.Gem);
                G.PelvarelEsManager.TrackSpecialTicketUse(userContext.User.TotalSpecialTicketUse);
                G.PelvarelEsManager.TrackShopBlueprintBuy(userContext.User.TotalShopBlueprintBuy);
                G.PelvarelEsManager.TrackShopPromotionBuy(userContext.User.TotalShopPromotionBuy);
            }

            // On Closed, OnUserChannelClose is posted through ChannelEventDispatcher rather than
            // run inline. It then starts HandleChannelClose as a coroutine on the application
            // component.
            channel.StateChanged += (a, state) =>
            {
                if (state == ChannelStateType.Closed)
                    ChannelEventDispatcher.Post(OnUserChannelClose, a);
            };

            if (progressReport != null)
                progressReport("Synchronize clock");

            // A failed permission query is ignored, and DefaultGmLevel keeps its earlier value.
            Task<Tuple<int, GmLevel>> getDefPermTask = user.GetDefaultPermission();
            yield return getDefPermTask.WaitHandle;
            if (getDefPermTask.Exception == null)
                G.MainContext.DefaultGmLevel = getDefPermTask.Result.Item2;

            yield return TimeSyncProcessor.ProcessSyncTime();

            Debug.LogFormat("minRtt={0}, s2c={1}", G.MainContext.MinRtt, G.MainContext.S2CInterval);

            // The task is completed first; clearing Pending on the observer's event dispatcher is
            // the final step.
            tcs.TrySetResult(true);
            
            var userEventDispatcher = userEventObserver.GetEventDispatcher();
            userEventDispatcher.Pending = false;
        }

        static void OnUserChannelClose(object channel)
        {
            G.ApplicationComponent.StartCoroutine(G.ApplicationComponent.HandleChannelClose());
        }
    }
}

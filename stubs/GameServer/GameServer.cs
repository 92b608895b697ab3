// Stand-in for the game server: listens on 127.0.0.1, keeps users and fun events in memory, answers each request through the Domain rules and kicks a user's earlier session on a second login.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Akka.Interfaced;
using Akka.Interfaced.SlimSocket;
using Akka.Interfaced.SlimSocket.Client;
using Domain;
using ProtoBuf;

namespace Mivorio.Server
{
    public class GameServerSettings
    {
        // 0 takes any free port; GameServer.Port tells which.
        public int Port;
        // The folder of the game data files (<name>.bytes) and the town maps (Map/<id>.json).
        public string GameDataPath;
        // What GetDefaultPermission answers.
        public GmLevel DefaultGmLevel;
    }

    public class GameServer : IDisposable
    {
        // The login gateway; each Login binds a user actor under the next id.
        public const int UserLoginActorId = 1;

        private readonly GameServerSettings _settings;
        private readonly PacketSerializer _serializer = PacketSerializer.CreatePacketSerializer<DomainProtobufSerializer>();
        // Requests run one at a time, whichever connection they come from.
        private readonly object _lock = new object();
        private readonly Dictionary<int, object> _actors = new Dictionary<int, object>();
        private readonly Dictionary<string, int> _uidByIid = new Dictionary<string, int>();
        private readonly Dictionary<int, User> _users = new Dictionary<int, User>();
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly Dictionary<int, TrackableFunEvent> _funEvents = new Dictionary<int, TrackableFunEvent>();
        private readonly Dictionary<int, MiniGameRankData> _miniGameRankings = new Dictionary<int, MiniGameRankData>();
        private TcpListener _listener;
        private int _lastActorId = UserLoginActorId;

        public int Port { get; private set; }
        // What ReportClientLog was sent: the uid and the log, in order.
        public List<Tuple<int, string>> ClientLogs { get; } = new List<Tuple<int, string>>();
        internal GameServerSettings Settings { get { return _settings; } }
        internal ITownSiteDataIdProvider TownSiteDataIdProvider { get; private set; }

        public GameServer(GameServerSettings settings)
        {
            _settings = settings;
            _actors.Add(UserLoginActorId, new UserLoginActor(this));

            var loader = new ServerGameDataLoader(settings.GameDataPath);
            var load = loader.ProcessLoad(null);
            while (load.MoveNext())
            {
            }
            TownSiteDataIdProvider = new MapTownSiteDataIdProvider(settings.GameDataPath);
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _settings.Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "GameServer.Accept" }.Start();
        }

        public void Dispose()
        {
            if (_listener != null)
                _listener.Stop();
            lock (_connections)
            {
                foreach (var connection in _connections.ToList())
                    connection.Close();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var connection = new Connection(this, _listener.AcceptTcpClient(), _serializer);
                    lock (_connections)
                        _connections.Add(connection);
                    new Thread(connection.Run) { IsBackground = true, Name = "GameServer.Connection" }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        internal void Closed(Connection connection)
        {
            lock (_connections)
                _connections.Remove(connection);
        }

        // The user of an iid, made (without a context yet) on its first login.
        internal User GetUser(string iid)
        {
            int uid;
            if (_uidByIid.TryGetValue(iid, out uid) == false)
            {
                uid = NewUser().Uid;
                _uidByIid.Add(iid, uid);
            }
            return _users[uid];
        }

        internal User NewUser()
        {
            var user = new User(_users.Count + 1);
            _users.Add(user.Uid, user);
            return user;
        }

        internal IEnumerable<User> Users
        {
            get { return _users.Values; }
        }

        // For a test's or a run's own call: changes the user's context outside any request, as one
        // tracked change under reason that reaches the user's client the way a rule's change does.
        public void ChangeUserContext(int uid, UserContextChangeReason reason, Action<TrackableUserContext> change)
        {
            lock (_lock)
                Track(_users[uid].Context, reason, change);
        }

        // For a test's or a run's own call: starts the fun event id as funEvent, changes it if it
        // runs, or stops it when funEvent is null, and sends the change to every logged-in user.
        public void ChangeFunEvent(int id, TrackableFunEvent funEvent)
        {
            lock (_lock)
            {
                var list = funEvent != null ? new List<TrackableFunEvent> { funEvent } : null;
                var running = _funEvents.ContainsKey(id);
                if (funEvent != null)
                    _funEvents[id] = funEvent;
                else
                    _funEvents.Remove(id);
                foreach (var user in _users.Values.Where(u => u.Observer != null))
                    user.Observer.FunEventChange(running ? null : list, running ? list : null, funEvent == null ? new List<int> { id } : null);
            }
        }

        // The running fun events, which a user gets as added at its login.
        internal List<TrackableFunEvent> FunEvents
        {
            get { return _funEvents.Values.ToList(); }
        }

        // The user's earlier session, if it is still connected, is told Kicked(DuplicatedLogin)
        // and its channel is closed.
        internal void KickEarlierSession(User user)
        {
            var observer = user.Observer as InterfacedObserver;
            var connection = observer != null ? observer.Channel as Connection : null;
            lock (_connections)
            {
                if (_connections.Contains(connection) == false)
                    return;
            }
            user.Observer.Kicked(KickReason.DuplicatedLogin);
            connection.Close();
        }

        // The users ranked by their best score in the mini game, best first from rank 1, under a
        // version that goes up whenever the ranking changes.
        internal MiniGameRankData MiniGameRanking(int dataId)
        {
            var rankers = _users.Values.Where(u => u.Context != null && u.Context.MiniGameScores.ContainsKey(dataId))
                                .OrderByDescending(u => u.Context.MiniGameScores[dataId].Score)
                                .Select((u, i) => new MiniGameRanker { Uid = u.Uid, Score = u.Context.MiniGameScores[dataId].Score, Rank = i + 1, UserName = u.Context.User.UserName })
                                .ToList();
            MiniGameRankData ranking;
            if (_miniGameRankings.TryGetValue(dataId, out ranking) == false || ranking.RankerList.SequenceEqual(rankers) == false)
                _miniGameRankings[dataId] = ranking = new MiniGameRankData { DataId = dataId, Version = (ranking != null ? ranking.Version : 0) + 1, RankerList = rankers };
            return ranking;
        }

        // What TrackerLock does for a rule: the changes made by change are sent as one, under reason.
        internal static void Track(TrackableUserContext context, UserContextChangeReason reason, Action<TrackableUserContext> change)
        {
            change(context);
            var tracker = context.Tracker;
            context.Tracker = new TrackableUserContextTracker();
            if (tracker.HasChange)
                context.NotifyContextChanged(tracker, reason, 0);
        }

        internal void BindIid(string iid, int uid)
        {
            _uidByIid[iid] = uid;
        }

        internal int Bind(object actor)
        {
            _actors.Add(++_lastActorId, actor);
            return _lastActorId;
        }

        internal void Handle(Connection connection, Packet packet)
        {
            lock (_lock)
            {
                var message = Invoke(connection, packet.ActorId, (IInterfacedPayload)packet.Message);
                if (packet.RequestId != 0)
                    connection.Send(new Packet { Type = PacketType.Response, ActorId = packet.ActorId, RequestId = packet.RequestId, Message = message });
            }
        }

        // Calls the interface method the payload names on the actor, with the payload's fields in
        // tag order, and answers its result in the return payload its payload table pairs with it
        // (none for a plain Task), or the exception.
        private object Invoke(Connection connection, int actorId, IInterfacedPayload payload)
        {
            object actor;
            if (_actors.TryGetValue(actorId, out actor) == false || payload.GetInterfaceType().IsInstanceOfType(actor) == false)
                return new ResultException(ResultCode.InvalidRequest);

            var observerUpdatable = payload as IPayloadObserverUpdatable;
            if (observerUpdatable != null)
                observerUpdatable.Update(o => ((InterfacedObserver)o).Channel = connection);

            var payloadType = payload.GetType();
            var name = payloadType.Name.Substring(0, payloadType.Name.Length - "_Invoke".Length);
            var args = payloadType.GetFields()
                                  .Where(f => f.IsDefined(typeof(ProtoMemberAttribute)))
                                  .OrderBy(f => f.GetCustomAttribute<ProtoMemberAttribute>().Tag)
                                  .Select(f => f.GetValue(payload))
                                  .ToArray();
            try
            {
                var task = (Done)payload.GetInterfaceType().GetMethod(name).Invoke(actor, args);
                var table = (Type[,])payloadType.DeclaringType.GetMethod("GetPayloadTypes").Invoke(null, null);
                var returnType = Enumerable.Range(0, table.GetLength(0)).Where(i => table[i, 0] == payloadType).Select(i => table[i, 1]).First();
                if (returnType == null)
                    return null;
                var message = Activator.CreateInstance(returnType);
                returnType.GetField("v").SetValue(message, task.Value);
                return message;
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException is ResultException)
                    return e.InnerException;
                Console.WriteLine("GameServer: " + name + " failed: " + e.InnerException);
                return new ResultException(ResultCode.InternalError);
            }
        }
    }

    internal class User
    {
        public readonly int Uid;
        public readonly TrackableUserServerConfig Config;
        // Made by IUserInitiator.Create.
        public TrackableUserContext Context;
        // The observer of the last Create or Load; it gets the context's changes.
        public IUserEventObserver Observer;

        public User(int uid)
        {
            Uid = uid;
            Config = new TrackableUserServerConfig { Uid = uid, RegDate = DateTime.UtcNow };
        }
    }

    // One client connection: reads its packets and writes the responses and notifications.
    internal class Connection : INotificationChannel
    {
        private readonly GameServer _server;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly PacketSerializer _serializer;
        private readonly object _sendLock = new object();

        public Connection(GameServer server, TcpClient client, PacketSerializer serializer)
        {
            _server = server;
            _client = client;
            _stream = client.GetStream();
            _serializer = serializer;
        }

        public void Run()
        {
            try
            {
                Packet packet;
                while ((packet = _serializer.Deserialize(_stream)) != null)
                    _server.Handle(this, packet);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                Close();
            }
        }

        public void Send(Packet packet)
        {
            lock (_sendLock)
            {
                try
                {
                    _serializer.Serialize(_stream, packet);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        public void Notify(NotificationMessage notificationMessage)
        {
            Send(new Packet { Type = PacketType.Notification, ActorId = notificationMessage.ObserverId, Message = notificationMessage.InvokePayload });
        }

        public void Close()
        {
            _client.Close();
            _server.Closed(this);
        }
    }

    // The game data the client loads, read from <GameDataPath>/<name>.bytes.
    internal class ServerGameDataLoader : DomainGameDataLoader
    {
        public ServerGameDataLoader(string path)
        {
            TypeModel = new DomainProtobufSerializer();
            StreamLoader = name => File.OpenRead(Path.Combine(path, name + ".bytes"));
            Error += (name, e) => Console.WriteLine("GameServer: game data " + name + " not loaded: " + e.Message);
        }
    }

    // An answered request: the actors' methods run at once, so their tasks are done when they return.
    internal class Done : Task
    {
        public object Value;

        public object WaitHandle { get { return null; } }
        public Exception Exception { get { return null; } }
        public TaskStatus Status { get { return TaskStatus.RanToCompletion; } }
    }

    internal class Done<T> : Done, Task<T>
    {
        public Done(T value)
        {
            Value = value;
        }

        public T Result { get { return (T)Value; } }
    }
}

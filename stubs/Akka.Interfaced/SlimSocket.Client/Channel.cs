// Stand-in for Akka.Interfaced.SlimSocket.Client: the channel, a TCP connection that sends requests and receives responses and notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Akka.Interfaced.SlimSocket.Client.TcpChannel;
using Common.Logging;

namespace Akka.Interfaced.SlimSocket.Client
{
    public enum ChannelStateType
    {
        Closed,
        Connecting,
        Connected,
    }

    public interface IChannel : IRequestWaiter
    {
        ChannelStateType State { get; }
        event Action<IChannel, ChannelStateType> StateChanged;
        Task<bool> ConnectAsync();
        void Close();
        TRef CreateRef<TRef>(int actorId = 1) where TRef : InterfacedActorRef, new();
        void Update(TimeSpan span);
    }

    public static class InterfacedActorRefSlimExtensions
    {
        public static bool IsChannelConnected(this InterfacedActorRef actorRef)
        {
            var channel = actorRef.RequestWaiter as IChannel;
            return channel != null && channel.State == ChannelStateType.Connected;
        }

        // Connects the channel the ref was given for its actor's address.
        public static Task<bool> ConnectChannelAsync(this InterfacedActorRef actorRef)
        {
            var channel = actorRef.RequestWaiter as IChannel;
            if (channel == null)
            {
                var tcs = new UnitySlimTaskCompletionSource<bool>();
                tcs.TrySetException(new InvalidOperationException("The actor has no channel"));
                return tcs;
            }
            return channel.ConnectAsync();
        }
    }
}

namespace Akka.Interfaced.SlimSocket.Client.TcpChannel
{
    // Sending runs on the caller's thread; a thread reads the packets and posts each to the
    // ChannelEventDispatcher, so responses complete their tasks and notifications reach their
    // observers on the frame loop.
    public class TcpClientChannel : IChannel
    {
        private readonly Communicator _communicator;
        private readonly IPEndPoint _endPoint;
        private readonly PacketSerializer _serializer;
        private readonly ILog _logger;
        private readonly object _sendLock = new object();
        private readonly Dictionary<int, Action<Packet>> _responseHandlers = new Dictionary<int, Action<Packet>>();
        private TcpClient _client;
        private int _lastRequestId;

        public TcpClientChannel(Communicator communicator, IPEndPoint endPoint)
        {
            _communicator = communicator;
            _endPoint = endPoint;
            _serializer = communicator.ChannelFactory.PacketSerializer;
            _logger = communicator.ChannelFactory.CreateChannelLogger != null ? communicator.ChannelFactory.CreateChannelLogger() : null;
        }

        public ChannelStateType State { get; private set; }
        public event Action<IChannel, ChannelStateType> StateChanged;

        public Task<bool> ConnectAsync()
        {
            var tcs = new UnitySlimTaskCompletionSource<bool>();
            var client = new TcpClient();
            SetState(ChannelStateType.Connecting);
            new Thread(() =>
            {
                try
                {
                    client.Connect(_endPoint);
                }
                catch (SocketException e)
                {
                    ChannelEventDispatcher.Post(_ =>
                    {
                        SetState(ChannelStateType.Closed);
                        tcs.TrySetException(e);
                    }, null);
                    return;
                }
                ChannelEventDispatcher.Post(_ =>
                {
                    _client = client;
                    if (_logger != null)
                        _logger.Info("Connected " + _endPoint);
                    SetState(ChannelStateType.Connected);
                    tcs.TrySetResult(true);
                }, null);
                Receive(client);
            }) { IsBackground = true, Name = "TcpClientChannel" }.Start();
            return tcs;
        }

        public void Close()
        {
            if (_client != null)
                Closed(_client);
        }

        public TRef CreateRef<TRef>(int actorId = 1)
            where TRef : InterfacedActorRef, new()
        {
            return new TRef { Target = new BoundActorTarget(actorId), RequestWaiter = this };
        }

        // The plain TCP channel has no session timers to run.
        public void Update(TimeSpan span)
        {
        }

        public void SendRequest(IRequestTarget target, RequestMessage requestMessage)
        {
            Send(new Packet { Type = PacketType.Request, ActorId = ((BoundActorTarget)target).Id, Message = requestMessage.InvokePayload });
        }

        public Task SendRequestAndWait(IRequestTarget target, RequestMessage requestMessage, TimeSpan? timeout)
        {
            return SendRequestAndReceive<object>(target, requestMessage, timeout);
        }

        public Task<TReturn> SendRequestAndReceive<TReturn>(IRequestTarget target, RequestMessage requestMessage, TimeSpan? timeout)
        {
            var tcs = new UnitySlimTaskCompletionSource<TReturn>();
            requestMessage.RequestId = ++_lastRequestId;
            _responseHandlers.Add(requestMessage.RequestId, packet =>
            {
                var exception = packet.Message as Exception;
                if (exception != null)
                    tcs.TrySetException(exception);
                else
                    tcs.TrySetResult(packet.Message != null ? (TReturn)((IValueGetable)packet.Message).Value : default(TReturn));
            });
            Send(new Packet { Type = PacketType.Request, ActorId = ((BoundActorTarget)target).Id, RequestId = requestMessage.RequestId, Message = requestMessage.InvokePayload });
            return tcs;
        }

        private void Send(Packet packet)
        {
            var client = _client;
            if (client == null)
            {
                Fail(packet.RequestId);
                return;
            }
            try
            {
                lock (_sendLock)
                    _serializer.Serialize(client.GetStream(), packet);
                return;
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            Closed(client);
        }

        private void Receive(TcpClient client)
        {
            try
            {
                Packet packet;
                while ((packet = _serializer.Deserialize(client.GetStream())) != null)
                    ChannelEventDispatcher.Post(OnPacket, packet);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            ChannelEventDispatcher.Post(_ => Closed(client), null);
        }

        private void OnPacket(object state)
        {
            var packet = (Packet)state;
            if (packet.Type == PacketType.Notification)
            {
                _communicator.Notify(packet.ActorId, (IInterfacedPayload)packet.Message);
                return;
            }

            Action<Packet> handler;
            if (_responseHandlers.TryGetValue(packet.RequestId, out handler) == false)
                return;
            _responseHandlers.Remove(packet.RequestId);

            // An actor bound on this channel gets it as its waiter; one bound elsewhere gets an
            // unconnected channel of its address for ConnectChannelAsync.
            var actorRefUpdatable = packet.Message as IPayloadActorRefUpdatable;
            if (actorRefUpdatable != null)
            {
                actorRefUpdatable.Update(o =>
                {
                    var actorRef = (InterfacedActorRef)o;
                    var address = ((BoundActorTarget)actorRef.Target).Address;
                    actorRef.RequestWaiter = address == null ? this : _communicator.CreateByAddress(address);
                });
            }
            handler(packet);
        }

        // The connection ended: the requests still waiting fail and the channel is Closed.
        private void Closed(TcpClient client)
        {
            if (client != _client)
                return;
            _client = null;
            client.Close();
            if (_logger != null)
                _logger.Info("Closed " + _endPoint);

            var requestIds = new List<int>(_responseHandlers.Keys);
            foreach (var requestId in requestIds)
                Fail(requestId);
            SetState(ChannelStateType.Closed);
        }

        private void Fail(int requestId)
        {
            Action<Packet> handler;
            if (_responseHandlers.TryGetValue(requestId, out handler) == false)
                return;
            _responseHandlers.Remove(requestId);
            handler(new Packet { Type = PacketType.Response, RequestId = requestId, Message = new InvalidOperationException("The channel is closed") });
        }

        private void SetState(ChannelStateType state)
        {
            State = state;
            if (StateChanged != null)
                StateChanged(this, state);
        }
    }
}

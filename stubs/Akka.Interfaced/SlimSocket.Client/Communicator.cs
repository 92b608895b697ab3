// Stand-in for Akka.Interfaced.SlimSocket.Client: the communicator, its channel factory and the channel types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Common.Logging;

namespace Akka.Interfaced.SlimSocket.Client
{
    public static class UnityCommunicatorFactory
    {
        public static Communicator Create()
        {
            ChannelEventDispatcher.EnsureCreated();
            return new Communicator();
        }
    }

    public class Communicator
    {
        private readonly List<IChannel> _channels = new List<IChannel>();
        private readonly ObserverRegistry _observerRegistry = new ObserverRegistry();

        public Communicator()
        {
            ChannelFactory = new ChannelFactory();
        }

        public ChannelFactory ChannelFactory { get; private set; }

        // The channels made and not closed yet.
        public IList<IChannel> Channels
        {
            get { return _channels; }
        }

        public IObserverRegistry ObserverRegistry
        {
            get { return _observerRegistry; }
        }

        public IChannel CreateByName(string name)
        {
            return Add(ChannelFactory.ChannelTypes.First(t => t.Name == name));
        }

        // The channel of an address a bound actor came with: the type registered with that tag.
        internal IChannel CreateByAddress(string address)
        {
            return Add(ChannelFactory.ChannelTypes.First(t => t.AddressTag == address));
        }

        internal void Notify(int observerId, IInterfacedPayload payload)
        {
            _observerRegistry.Notify(observerId, payload);
        }

        private IChannel Add(IClientChannelType type)
        {
            var channel = type.Create(this);
            _channels.Add(channel);
            channel.StateChanged += (c, state) =>
            {
                if (state == ChannelStateType.Closed)
                    _channels.Remove(c);
            };
            return channel;
        }
    }

    public class ChannelFactory
    {
        private readonly List<IClientChannelType> _channelTypes = new List<IClientChannelType>();

        public Func<ILog> CreateChannelLogger { get; set; }
        public PacketSerializer PacketSerializer { get; set; }

        internal IEnumerable<IClientChannelType> ChannelTypes
        {
            get { return _channelTypes; }
        }

        public void RegisterChannelType(IClientChannelType channelType)
        {
            _channelTypes.Add(channelType);
        }
    }

    public interface IClientChannelType
    {
        string Name { get; }
        string AddressTag { get; }
        IChannel Create(Communicator communicator);
    }
}

namespace Akka.Interfaced.SlimSocket.Client.TcpChannel
{
    public class TcpClientChannelType : IClientChannelType
    {
        public string Name
        {
            get { return "Tcp"; }
        }

        public string AddressTag { get; set; }
        public IPEndPoint ConnectEndPoint { get; set; }

        public IChannel Create(Communicator communicator)
        {
            return new TcpClientChannel(communicator, ConnectEndPoint);
        }
    }
}

namespace Akka.Interfaced.SlimSocket.Client.SessionChannel
{
    using Akka.Interfaced.SlimSocket.Client.TcpChannel;

    public class SessionSettings
    {
        public TimeSpan OfflineTimeout { get; set; }
        public TimeSpan RebindTimeout { get; set; }
        public TimeSpan RebindCoolTimeTimeout { get; set; }
        public TimeSpan TimeWaitTimeout { get; set; }
        public TimeSpan AliveCheckInterval { get; set; }
        public TimeSpan AliveCheckWaitInterval { get; set; }
    }

    // The session channel of the stand-in is a plain TCP channel: it keeps its settings but
    // neither rebinds nor checks that the peer is alive.
    public class SessionClientChannelType : IClientChannelType
    {
        public string Name
        {
            get { return "Session"; }
        }

        public string AddressTag { get; set; }
        public IPEndPoint ConnectEndPoint { get; set; }
        public SessionSettings SessionSettings { get; set; }

        public IChannel Create(Communicator communicator)
        {
            return new TcpClientChannel(communicator, ConnectEndPoint);
        }
    }
}

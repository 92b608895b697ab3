// Stand-in for Akka.Interfaced.SlimSocket: the packets a client channel and the server exchange, and the bound actor target.
namespace Akka.Interfaced.SlimSocket
{
    public enum PacketType : byte
    {
        Request = 1,
        Response = 2,
        Notification = 3,
    }

    public class Packet
    {
        public PacketType Type;
        // Request: the actor the request goes to; Notification: the observer it goes to.
        public int ActorId;
        // Request: 0 when no response is wanted; Response: the id of the request it answers.
        public int RequestId;
        // Request and Notification: the invoke payload; Response: the return payload, null for a
        // plain completion, or the exception the request failed with.
        public object Message;
    }

    // An actor the server has bound on a channel. Address names the channel to reach it through;
    // null means the channel the ref came in on.
    public class BoundActorTarget : IRequestTarget
    {
        public int Id { get; private set; }
        public string Address { get; private set; }

        public BoundActorTarget(int id, string address = null)
        {
            Id = id;
            Address = address;
        }

        public IRequestWaiter DefaultRequestWaiter
        {
            get { return null; }
        }
    }
}

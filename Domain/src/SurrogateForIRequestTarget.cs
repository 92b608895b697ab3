namespace Domain
{
    using Akka.Interfaced;
    using Akka.Interfaced.SlimSocket;
    using ProtoBuf;

    /// <summary>
    /// An actor ref's target on the wire: the id the server bound the actor under and the address
    /// of the channel that reaches it.
    /// </summary>
    [ProtoContract]
    public class SurrogateForIRequestTarget
    {
        [ProtoMember(1)]
        public int Id;
        [ProtoMember(2)]
        public string Address;

        [ProtoConverter]
        public static SurrogateForIRequestTarget Convert(IRequestTarget value)
        {
            if (value == null)
                return null;

            var target = (BoundActorTarget)value;
            return new SurrogateForIRequestTarget { Id = target.Id, Address = target.Address };
        }

        [ProtoConverter]
        public static IRequestTarget Convert(SurrogateForIRequestTarget value)
        {
            if (value == null)
                return null;

            return new BoundActorTarget(value.Id, value.Address);
        }
    }
}

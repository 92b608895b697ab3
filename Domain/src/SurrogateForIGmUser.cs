/*
 * Lets protobuf-net serialize IGmUser references by replacing each one with its Target and
 * rebuilding a GmUserRef from it. Null maps to null in both directions, and the request waiter and
 * timeout are not carried.
 */
namespace Domain
{
    using Akka.Interfaced;
    using ProtoBuf;
    using System;

    [ProtoContract]
    public class SurrogateForIGmUser
    {
        [ProtoMember(1)]
        public IRequestTarget Target;

        [ProtoConverter]
        public static SurrogateForIGmUser Convert(IGmUser value)
        {
            if (value == null)
            {
                return null;
            }
            return new SurrogateForIGmUser { 
                Target = ((GmUserRef) value).Target
            };
        }

        [ProtoConverter]
        public static IGmUser Convert(SurrogateForIGmUser value)
        {
            if (value == null)
            {
                return null;
            }
            return new GmUserRef(value.Target);
        }
    }
}

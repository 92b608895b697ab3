// Stand-in for Akka.Interfaced (client flavour): Cast, a ref of another interface on the same actor.
namespace Akka.Interfaced
{
    public static class InterfacedActorRefExtensions
    {
        public static TRef Cast<TRef>(this InterfacedActorRef actorRef)
            where TRef : InterfacedActorRef, new()
        {
            if (actorRef == null)
                return null;

            return new TRef
            {
                Target = actorRef.Target,
                RequestWaiter = actorRef.RequestWaiter,
                Timeout = actorRef.Timeout,
            };
        }
    }
}

namespace Mivorio
{
    /// <summary>
    /// Marker of the events that GameEventSystem dispatches. Handlers are found by the event's
    /// exact runtime type, so the interface has no members.
    /// </summary>
    public interface IGameEvent
    {
    }
}

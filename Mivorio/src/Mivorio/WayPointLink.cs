namespace Mivorio
{
    /// <summary>
    /// A one-way link between two way points, by key.
    /// </summary>
    public class WayPointLink : IEdge
    {
        public int From { get; set; }
        public int To { get; set; }
    }
}

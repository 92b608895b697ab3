namespace Mivorio
{
    /// <summary>
    /// The sorting layer names renderers are put on, beside Layer.Name.
    /// </summary>
    public static class SortingLayerName
    {
        public static readonly string Ground = "Ground";
        public static readonly string Default = "Default";
        public static readonly string OverDefault = "OverDefault";
        public static readonly string HighObjectFX = "HighObjectFX";
    }
}

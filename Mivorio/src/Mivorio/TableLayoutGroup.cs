using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// Lays its children out in rows of columns: one column per ColumnWidths entry, rows at least
    /// MinimumRowHeight high and RowSpacing apart. ColumnHeights gives the height of the cells;
    /// the lists take the first one as their row height.
    /// </summary>
    public class TableLayoutGroup : LayoutGroup
    {
        public float[] ColumnWidths = new float[] { 100f };
        public float[] ColumnHeights = new float[] { 100f };
        public float MinimumRowHeight = 100f;
        public float RowSpacing = 0f;
    }
}

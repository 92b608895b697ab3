using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// A long list in a ScrollRect drawn with only as many elements as fit in the viewport, one
    /// row more. The elements are copies of Template placed in the table's rows; as the list
    /// scrolls they move to the rows that come into view and are set up with that row's data.
    /// </summary>
    public class PooledScrollRect
    {
        private readonly object _parent;
        private readonly ScrollRect _scrollRect;
        private readonly TableLayoutGroup _table;
        private readonly List<PooledScrollRectElement> _elements = new List<PooledScrollRectElement>();
        private int _firstRow = -1;

        /// <summary>
        /// parent is handed to each element's Setup, usually the dialog that owns the list.
        /// </summary>
        public PooledScrollRect(object parent, ScrollRect scrollRect, TableLayoutGroup table)
        {
            _parent = parent;
            _scrollRect = scrollRect;
            _table = table;
            _scrollRect.onValueChanged.AddListener(OnScroll);
        }

        public List<int> ListData { get; set; }
        /// <summary>
        /// The height of a row.
        /// </summary>
        public float ElementSize { get; set; }
        /// <summary>
        /// The gap between two rows.
        /// </summary>
        public float Spacing { get; set; }
        public PooledScrollRectElement Template { get; set; }

        private int ColumnCount
        {
            get { return _table.ColumnWidths.Length; }
        }

        private int RowCount
        {
            get { return (ListData.Count + ColumnCount - 1) / ColumnCount; }
        }

        /// <summary>
        /// Makes the elements, sizes the content for every row and fills the rows in view.
        /// </summary>
        public void Setup()
        {
            Template.gameObject.SetActive(false);
            Refresh();
        }

        /// <summary>
        /// Shows the list as ListData is now: as many elements as the view needs for its count
        /// (the extra ones are destroyed), the content sized for its rows, the rows placed again.
        /// </summary>
        public void Refresh()
        {
            var visibleRowCount = Mathf.CeilToInt(_scrollRect.viewport.rect.height / (ElementSize + Spacing)) + 1;
            var elementCount = Mathf.Min(visibleRowCount * ColumnCount, ListData.Count);
            while (_elements.Count < elementCount)
            {
                _elements.Add(Object.Instantiate(Template, _table.transform, false));
            }
            while (_elements.Count > elementCount)
            {
                Object.Destroy(_elements[elementCount].gameObject);
                _elements.RemoveAt(elementCount);
            }

            var content = _scrollRect.content;
            content.sizeDelta = new Vector2(content.sizeDelta.x, _table.padding.top + RowCount * (ElementSize + Spacing) - Spacing + _table.padding.bottom);

            _firstRow = -1;
            Place();
        }

        /// <summary>
        /// Whether an element shows the data at dataIndex now, i.e. it is in or next to the view.
        /// </summary>
        public bool IsExistActiveElement(int dataIndex)
        {
            return _elements.Exists(e => e.gameObject.activeSelf && e.Placement == dataIndex);
        }

        private void OnScroll(Vector2 normalizedPosition)
        {
            Place();
        }

        /// <summary>
        /// The elements take the rows from the first one in view down; those past the end of the
        /// data are hidden. Nothing changes while the first row in view stays the same.
        /// </summary>
        private void Place()
        {
            var rowHeight = ElementSize + Spacing;
            var scrollHeight = Mathf.Max(_scrollRect.content.rect.height - _scrollRect.viewport.rect.height, 0f);
            // Normalized position 1 is the top of the list.
            var top = (1f - _scrollRect.verticalNormalizedPosition) * scrollHeight - _table.padding.top;
            var visibleRowCount = _elements.Count / ColumnCount;
            var firstRow = Mathf.Clamp(Mathf.FloorToInt(top / rowHeight), 0, Mathf.Max(RowCount - visibleRowCount, 0));
            if (firstRow == _firstRow)
            {
                return;
            }
            _firstRow = firstRow;

            for (int i = 0; i < _elements.Count; ++i)
            {
                var element = _elements[i];
                var placement = firstRow * ColumnCount + i;
                if (placement >= ListData.Count)
                {
                    element.gameObject.SetActive(false);
                    continue;
                }

                var column = placement % ColumnCount;
                var x = (float)_table.padding.left;
                for (int c = 0; c < column; ++c)
                {
                    x += _table.ColumnWidths[c];
                }
                var rt = element.GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2(x, -(_table.padding.top + (placement / ColumnCount) * rowHeight));
                element.gameObject.SetActive(true);
                element.Setup(placement, ListData, _parent);
            }
        }
    }
}

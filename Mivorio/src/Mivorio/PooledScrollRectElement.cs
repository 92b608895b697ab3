using System.Collections.Generic;
using UnityEngine;

namespace Mivorio
{
    /// <summary>
    /// One pooled row of a PooledScrollRect. The same element is reused for different data as
    /// the list scrolls, so it reads its data at Placement each time Setup runs.
    /// </summary>
    public abstract class PooledScrollRectElement : MonoBehaviour
    {
        /// <summary>
        /// The index into the list data of what this element shows now.
        /// </summary>
        public int Placement { get; private set; }

        protected abstract void Setup(List<int> dataList, object parent);

        internal void Setup(int placement, List<int> dataList, object parent)
        {
            Placement = placement;
            Setup(dataList, parent);
        }
    }
}

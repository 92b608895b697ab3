using System.Collections.Generic;

namespace Domain
{
    /// <summary>
    /// Reuses lists to spare allocations. Get always returns an empty list.
    /// </summary>
    public static class ListPool<T>
    {
        [System.ThreadStatic]
        private static Stack<List<T>> _pool;

        public static List<T> Get()
        {
            if (_pool == null || _pool.Count == 0)
                return new List<T>();
            return _pool.Pop();
        }

        public static void Release(List<T> list)
        {
            list.Clear();
            (_pool ?? (_pool = new Stack<List<T>>())).Push(list);
        }
    }
}

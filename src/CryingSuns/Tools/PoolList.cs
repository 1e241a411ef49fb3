using System.Collections.Generic;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Pool of lists, to avoid allocating temporary lists: Reserve one, use it, Free it.
    /// </summary>
    public static class PoolList<T>
    {
        /// <summary>
        /// One stack for each element type T, shared by all threads under its lock.
        /// </summary>
        private static readonly Stack<List<T>> freeLists = new Stack<List<T>>();

        /// <summary>
        /// An empty list, taken from the pool when it holds one.
        /// </summary>
        public static List<T> Reserve()
        {
            lock (freeLists)
            {
                if (freeLists.Count > 0)
                {
                    return freeLists.Pop();
                }
            }
            return new List<T>();
        }

        /// <summary>
        /// Empties the list and gives it back to the pool: it must not be used after.
        /// </summary>
        public static void Free(List<T> _list)
        {
            if (_list == null)
            {
                return;
            }
            // Cleared before pooling, with its capacity kept, so Reserve hands out empty lists.
            _list.Clear();
            lock (freeLists)
            {
                // A second Free of the same list is ignored; otherwise two callers could get it at
                // once.
                if (!freeLists.Contains(_list))
                {
                    freeLists.Push(_list);
                }
            }
        }
    }
}

using System.Collections.Generic;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Pool of dictionaries, to avoid allocating temporary ones: Reserve one, use it, Free it.
    /// </summary>
    public static class PoolDictionary<K, V>
    {
        /// <summary>
        /// One stack for each pair of K and V types, shared by all threads under its lock.
        /// </summary>
        private static readonly Stack<Dictionary<K, V>> freeDictionaries = new Stack<Dictionary<K, V>>();

        /// <summary>
        /// An empty dictionary, taken from the pool when it holds one.
        /// </summary>
        public static Dictionary<K, V> Reserve()
        {
            lock (freeDictionaries)
            {
                if (freeDictionaries.Count > 0)
                {
                    return freeDictionaries.Pop();
                }
            }
            return new Dictionary<K, V>();
        }

        /// <summary>
        /// Empties the dictionary and gives it back to the pool: it must not be used after.
        /// </summary>
        public static void Free(Dictionary<K, V> _dictionary)
        {
            if (_dictionary == null)
            {
                return;
            }
            // Cleared before pooling, with its capacity kept, so Reserve always hands out an empty
            // dictionary.
            _dictionary.Clear();
            lock (freeDictionaries)
            {
                // A second Free of the same dictionary is ignored; otherwise two Reserve calls
                // could get it at once.
                if (!freeDictionaries.Contains(_dictionary))
                {
                    freeDictionaries.Push(_dictionary);
                }
            }
        }
    }
}

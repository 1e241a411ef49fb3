using CryingSuns.Fight;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Pool of HexCellGroups, to avoid allocating temporary ones: Reserve one, use it, Free it.
    /// </summary>
    public static class PoolHexCellGroup
    {
        /// <summary>
        /// An empty group, taken from the pool when it holds one.
        /// </summary>
        public static HexCellGroup Reserve()
        {
            // Emptying on Free relies on Pool<T> finding a public parameterless Clear on
            // HexCellGroup.
            return Pool<HexCellGroup>.Reserve();
        }

        /// <summary>
        /// Empties the group and gives it back to the pool: it must not be used after.
        /// </summary>
        public static void Free(HexCellGroup _group)
        {
            Pool<HexCellGroup>.Free(_group);
        }
    }
}

/*
 * Serializable pairing of a float weight with a leaf tag filter.
 */
using System;

namespace CryingSuns.Tools
{
    [Serializable]
    public struct TagFilterBranchLeaf
    {
        public float weight;

        public TagFilterLeaf filter;
    }
}

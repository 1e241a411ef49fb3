/*
 * Serializable pairing of a float weight with an operator tag filter.
 */
using System;

namespace CryingSuns.Tools
{
    [Serializable]
    public struct TagFilterBranchOperator
    {
        public float weight;

        public TagFilterOperator filter;
    }
}

/*
 * A weighted path node that fills a caller-supplied list with its neighbours.
 */
using System.Collections.Generic;


namespace CryingSuns.Tools
{
    public interface IPathItem
    {
        float Weight { get; }

        void FillWithNeighbours( List<IPathItem> _neighbours );
    }
}

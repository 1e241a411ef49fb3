using System.Collections.Generic;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Shortest path between two path items, stepping from neighbour to neighbour.
    /// Entering an item costs its Weight (Dijkstra; weights are never negative).
    /// </summary>
    public static class Pathfinder
    {
        /// <summary>
        /// Fills _path with the items from _from to _to, both included, along the cheapest path
        /// made of at most _maxSteps steps. _path is left empty when no such path exists.
        /// </summary>
        public static void FillWithPath(List<IPathItem> _path, IPathItem _from, IPathItem _to, int _maxSteps = int.MaxValue)
        {
            _path.Clear();

            if (_from == null || _to == null)
            {
                return;
            }

            Dictionary<IPathItem, float> costs = new Dictionary<IPathItem, float>();
            Dictionary<IPathItem, int> steps = new Dictionary<IPathItem, int>();
            Dictionary<IPathItem, IPathItem> previous = new Dictionary<IPathItem, IPathItem>();
            HashSet<IPathItem> done = new HashSet<IPathItem>();
            PriorityQueue<IPathItem, float> open = new PriorityQueue<IPathItem, float>();
            List<IPathItem> neighbours = new List<IPathItem>();

            costs[_from] = 0f;
            steps[_from] = 0;
            open.Enqueue(_from, 0f);

            while (open.Count > 0)
            {
                IPathItem current = open.Dequeue();

                if (!done.Add(current))
                {
                    continue;
                }

                if (current == _to)
                {
                    break;
                }

                if (steps[current] >= _maxSteps)
                {
                    continue;
                }

                neighbours.Clear();
                current.FillWithNeighbours(neighbours);

                foreach (IPathItem neighbour in neighbours)
                {
                    if (neighbour == null || done.Contains(neighbour))
                    {
                        continue;
                    }

                    float cost = costs[current] + neighbour.Weight;
                    float knownCost;

                    if (!costs.TryGetValue(neighbour, out knownCost) || cost < knownCost)
                    {
                        costs[neighbour] = cost;
                        steps[neighbour] = steps[current] + 1;
                        previous[neighbour] = current;
                        open.Enqueue(neighbour, cost);
                    }
                }
            }

            if (!done.Contains(_to))
            {
                return;
            }

            for (IPathItem item = _to; item != null; previous.TryGetValue(item, out item))
            {
                _path.Add(item);

                if (item == _from)
                {
                    break;
                }
            }

            _path.Reverse();
        }
    }
}

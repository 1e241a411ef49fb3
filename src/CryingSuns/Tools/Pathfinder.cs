/*
 * Searches states made of an item and the number of steps taken to reach it, so a cheaper but
 * longer path cannot hide a dearer one that fits within _maxSteps. States leave a priority queue
 * in order of cost. An item is expanded again only when it is popped with fewer steps than before,
 * because fewer steps can reach further under the limit. The path is rebuilt backwards from the
 * target's popped state through the previous-state links, then reversed.
 */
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

            // Keyed by item and exact step count: the cheapest known cost of reaching that item in
            // that many steps.
            Dictionary<(IPathItem, int), float> costs = new Dictionary<(IPathItem, int), float>();
            // Fewest steps with which each item has been popped; a later pop with as many or more
            // steps cannot do better.
            Dictionary<IPathItem, int> steps = new Dictionary<IPathItem, int>();
            Dictionary<(IPathItem, int), (IPathItem, int)> previous = new Dictionary<(IPathItem, int), (IPathItem, int)>();
            HashSet<IPathItem> done = new HashSet<IPathItem>();
            PriorityQueue<(IPathItem, int), float> open = new PriorityQueue<(IPathItem, int), float>();
            List<IPathItem> neighbours = new List<IPathItem>();

            costs[(_from, 0)] = 0f;
            open.Enqueue((_from, 0), 0f);

            while (open.Count > 0)
            {
                (IPathItem current, int currentSteps) = open.Dequeue();
                int bestSteps;

                if (steps.TryGetValue(current, out bestSteps) && bestSteps <= currentSteps)
                {
                    continue;
                }

                steps[current] = currentSteps;
                done.Add(current);

                // When _from equals _to, it is popped at step 0 and the path is that one item.
                if (current == _to)
                {
                    break;
                }

                // An item at the limit can still be the target, which was checked above, but it is
                // not expanded further.
                if (currentSteps >= _maxSteps)
                {
                    continue;
                }

                neighbours.Clear();
                current.FillWithNeighbours(neighbours);

                foreach (IPathItem neighbour in neighbours)
                {
                    if (neighbour == null || (steps.TryGetValue(neighbour, out bestSteps) && bestSteps <= currentSteps + 1))
                    {
                        continue;
                    }

                    // For example, from a cost of 3 into a neighbour of Weight 2 gives 5. The
                    // neighbour is kept only if no cheaper cost is known for the same step count.
                    float cost = costs[(current, currentSteps)] + neighbour.Weight;
                    float knownCost;

                    if (!costs.TryGetValue((neighbour, currentSteps + 1), out knownCost) || cost < knownCost)
                    {
                        costs[(neighbour, currentSteps + 1)] = cost;
                        previous[(neighbour, currentSteps + 1)] = (current, currentSteps);
                        open.Enqueue((neighbour, currentSteps + 1), cost);
                    }
                }
            }

            // _to was never popped, so it cannot be reached within _maxSteps and _path stays
            // empty.
            if (!done.Contains(_to))
            {
                return;
            }

            // The start state has no previous entry, so TryGetValue then yields a null item, which
            // ends the loop. The break on _from also stops there. Example: C reached in 2 steps
            // gives (C,2), (B,1), (A,0).
            for ((IPathItem, int) item = (_to, steps[_to]); item.Item1 != null; previous.TryGetValue(item, out item))
            {
                _path.Add(item.Item1);

                if (item.Item1 == _from)
                {
                    break;
                }
            }

            // The items were gathered from the target back to the start, so reversing puts _from
            // first.
            _path.Reverse();
        }
    }
}

/*
 * Keeps a static stack of spare List<NavigationSystem> instances. Request reuses the most recently
 * released list, growing its capacity to at least the requested size, or creates a new list when
 * the stack is empty. The Release extension clears a list and pushes it back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Navigation
{
    public static class NavigationSystemListPool
    {
        private static Stack<List<NavigationSystem>> pool = new Stack<List<NavigationSystem>>(50);

        public static List<NavigationSystem> Request(int _initialCapacity = 10)
        {
            if (pool.Count > 0)
            {
                List<NavigationSystem> list = pool.Pop();
                if (list.Capacity < _initialCapacity)
                {
                    list.Capacity = _initialCapacity;
                }
                return list;
            }
            return new List<NavigationSystem>(_initialCapacity);
        }

        public static void Release(this List<NavigationSystem> _list)
        {
            _list.Clear();
            pool.Push(_list);
        }
    }
}

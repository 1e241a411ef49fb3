using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace CryingSuns
{
    /// <summary>
    /// A list of updatables, all updated by one call. The removable ones that ask for it are taken out
    /// of the list after each update, and cleaned.
    /// </summary>
    public class UpdatableList : IEnumerable<IUpdatable>
    {
        public event UnityAction<IUpdatable> OnUpdatableAdded;
        public event UnityAction<IUpdatable> OnUpdatableRemoved;

        private readonly List<IUpdatable> updatables = new List<IUpdatable>();

        /// <summary>
        /// The owner of the list, named in its warnings.
        /// </summary>
        public object NonNullObject { get; set; }

        public int Count { get { return updatables.Count; } }

        /// <summary>
        /// The updatable at _index; setting it replaces the entry in place (an updated copy of a struct), without events.
        /// </summary>
        public IUpdatable this[int _index]
        {
            get { return updatables[_index]; }
            set { updatables[_index] = value; }
        }

        public IUpdatable GetAt(int _index)
        {
            return updatables[_index];
        }

        public void Add(IUpdatable _updatable)
        {
            // Null is refused with a warning; duplicates are accepted.
            if (_updatable == null)
            {
                UnityEngine.Debug.LogWarning("Trying to add a null updatable to the list of " + NonNullObject);
                return;
            }
            updatables.Add(_updatable);
            OnUpdatableAdded?.Invoke(_updatable);
        }

        public bool Remove(IUpdatable _updatable)
        {
            // Matches by Equals, so an equal struct removes the first equal entry.
            int index = updatables.IndexOf(_updatable);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int _index)
        {
            IUpdatable removed = updatables[_index];
            updatables.RemoveAt(_index);
            OnUpdatableRemoved?.Invoke(removed);
        }

        public void Clear()
        {
            // From the end, so each index stays valid; OnUpdatableRemoved fires last to first.
            for (int i = updatables.Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }
        }

        /// <summary>
        /// Updates every updatable of the list (those added during the update wait for the next one), then takes
        /// out and cleans the removable ones that should be removed.
        /// </summary>
        public void Update(float _deltaTime)
        {
            // A snapshot, so updatables can add or remove entries during their Update without
            // breaking the loop. The pooled list must go back through Free.
            List<IUpdatable> toUpdate = Tools.PoolList<IUpdatable>.Reserve();
            toUpdate.AddRange(updatables);
            foreach (IUpdatable updatable in toUpdate)
            {
                // Entries removed earlier in this pass are skipped; each check walks the list, so
                // a pass costs n × n comparisons.
                if (IsStillListed(updatable))
                {
                    updatable.Update(_deltaTime);
                }
            }
            Tools.PoolList<IUpdatable>.Free(toUpdate);

            for (int i = updatables.Count - 1; i >= 0; i--)
            {
                // The index check covers handlers or cleanups that shrank the list by more than
                // one entry.
                if (i < updatables.Count && updatables[i] is IRemovableUpdatable removable && removable.ShouldBeRemoved)
                {
                    // Taken out first, so OnUpdatableRemoved fires before CleanUponRemoval.
                    RemoveAt(i);
                    removable.CleanUponRemoval();
                }
            }
        }

        /// <summary>
        /// Whether this very object (not an equal one: structs are listed boxed) is still in the list.
        /// </summary>
        private bool IsStillListed(IUpdatable _updatable)
        {
            foreach (IUpdatable listed in updatables)
            {
                if (ReferenceEquals(listed, _updatable))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<IUpdatable> GetEnumerator()
        {
            return updatables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return updatables.GetEnumerator();
        }
    }
}

/*
 * Combines child handles into one. It subscribes to each child's state-change event and recomputes
 * its own state from all children whenever a child is added, removed or changes. It is shown or
 * hidden only when every child agrees. It is showing or hidding when only that kind of transition
 * is under way. Otherwise it heads away from its last settled state. With no children it behaves
 * as a plain handle, and InstantShow and InstantHide act only then. Clear unsubscribes from and
 * empties the children without recomputing, so the last derived state remains.
 */
using System.Collections.Generic;

namespace CryingSuns.Tools
{
    /// <summary>
    /// A displayable handle made of other handles: shown when all of them are shown, hidden when all are hidden, and
    /// showing or hidding while they go from one to the other. Without handles, it is shown and hidden by InstantShow
    /// and InstantHide; with handles, its state is theirs.
    /// </summary>
    public class DisplayableHandleMany : AbstractDisplayableHandle
    {
        private readonly List<AbstractDisplayableHandle> handles = new List<AbstractDisplayableHandle>();

        public int Count
        {
            get { return handles.Count; }
        }

        public void AddHandle(AbstractDisplayableHandle _handle)
        {
            // Ignoring duplicates keeps the callback subscribed once per child, so one change
            // triggers one refresh.
            if (_handle == null || handles.Contains(_handle))
            {
                return;
            }

            handles.Add(_handle);
            _handle.OnStateChanged += OnHandleStateChangedCb;
            // Recomputes at once, so the group reflects the new child's current state without
            // waiting for it to change.
            RefreshState();
        }

        public void RemoveHandle(AbstractDisplayableHandle _handle)
        {
            // Remove returns false for a handle that was never added, so nothing is unsubscribed
            // or recomputed then.
            if (_handle == null || !handles.Remove(_handle))
            {
                return;
            }

            _handle.OnStateChanged -= OnHandleStateChangedCb;
            // After the last child is removed, RefreshState returns early and the previous derived
            // state stays.
            RefreshState();
        }

        public void Clear()
        {
            foreach (AbstractDisplayableHandle handle in handles)
            {
                handle.OnStateChanged -= OnHandleStateChangedCb;
            }
            handles.Clear();
        }

        public override void InstantShow()
        {
            // With children, the state is derived from theirs, so an instant show here would be
            // overwritten and is skipped.
            if (handles.Count == 0)
            {
                base.InstantShow();
            }
        }

        public override void InstantHide()
        {
            if (handles.Count == 0)
            {
                base.InstantHide();
            }
        }

        public override string ToDetailedString(int _depth = 0)
        {
            string result = base.ToDetailedString(_depth);
            foreach (AbstractDisplayableHandle handle in handles)
            {
                result += "\n" + handle.ToDetailedString(_depth + 1);
            }
            return result;
        }

        private void OnHandleStateChangedCb(AbstractDisplayableHandle _handle)
        {
            RefreshState();
        }

        private void RefreshState()
        {
            // With no children there is nothing to combine, so the state set directly or last
            // derived is kept.
            if (handles.Count == 0)
            {
                return;
            }

            bool allShown = true;
            bool allHidden = true;
            bool anyShowing = false;
            bool anyHidding = false;
            foreach (AbstractDisplayableHandle handle in handles)
            {
                DisplayableState handleState = handle.State;
                allShown &= handleState == DisplayableState.shown;
                allHidden &= handleState == DisplayableState.hidden;
                anyShowing |= handleState == DisplayableState.showing;
                anyHidding |= handleState == DisplayableState.hidding;
            }

            // Example: children shown, showing and hidden are neither all shown nor all hidden;
            // one is showing and none is hidding, so the group becomes showing.
            if (allShown)
            {
                State = DisplayableState.shown;
            }
            else if (allHidden)
            {
                State = DisplayableState.hidden;
            }
            else if (anyShowing && !anyHidding)
            {
                State = DisplayableState.showing;
            }
            else if (anyHidding && !anyShowing)
            {
                State = DisplayableState.hidding;
            }
            else if (State == DisplayableState.shown)
            {
                // No longer all shown.
                State = DisplayableState.hidding;
            }
            else if (State == DisplayableState.hidden)
            {
                // No longer all hidden.
                State = DisplayableState.showing;
            }
        }
    }
}

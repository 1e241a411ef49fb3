/*
 * Models the show/hide lifecycle of a displayable as a four-state machine (hidden, showing, shown,
 * hidding) and announces each change. IDisplayableRead exposes only the state and the events.
 * AbstractDisplayableHandle owns the state. Its protected start/end methods move it through the
 * State setter, which records the previous state, raises the event for the new state and then
 * OnStateChanged. DisplayableHandle makes those four methods public so that an outside caller
 * drives each transition.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Released by a Displayable component. This is the external representation of the displayable state useful for external users.
    /// </summary>
    public interface IDisplayableRead
    {
        event UnityAction<AbstractDisplayableHandle> OnShowing;
        event UnityAction<AbstractDisplayableHandle> OnShown;
        event UnityAction<AbstractDisplayableHandle> OnHidding;
        event UnityAction<AbstractDisplayableHandle> OnHidden;
        event UnityAction<AbstractDisplayableHandle> OnStateChanged;

        DisplayableState PreviousState { get; }
        DisplayableState State { get; }

        bool IsShown { get; }
        bool IsShowing { get; }
        /// <summary>
        /// True during showing as well as once shown, so callers can treat a show in progress as
        /// visible.
        /// </summary>
        bool IsShownOrShowing { get; }

        string ToString();
        string ToDetailedString(int _depth = 0);
    }

    /// <summary>
    /// Abstract class that manages the state of a displayable and allows to register for state change callback.
    /// </summary>
    public abstract class AbstractDisplayableHandle : IDisplayableRead
    {
        public event UnityAction<AbstractDisplayableHandle> OnShowing;
        public event UnityAction<AbstractDisplayableHandle> OnShown;
        public event UnityAction<AbstractDisplayableHandle> OnHidding;
        public event UnityAction<AbstractDisplayableHandle> OnHidden;
        public event UnityAction<AbstractDisplayableHandle> OnStateChanged;

        /// <summary>
        /// Used only in ToString to identify what the handle controls.
        /// </summary>
        public object target;

        [SerializeField]
        private DisplayableState previousState = DisplayableState.hidden;
        public DisplayableState PreviousState { get { return previousState; } }

        [SerializeField]
        private DisplayableState state = DisplayableState.hidden;
        public DisplayableState State
        {
            get { return state; }
            protected set
            {
                // Setting the current state again is a no-op that raises no event, so repeated
                // start or end calls are silent.
                if (State != value)
                {
                    // previousState is updated before state, so handlers of either event can read
                    // both values.
                    previousState = state;
                    state = value;

                    // The state-specific event always fires before OnStateChanged.
                    switch (State)
                    {
                        case DisplayableState.showing:
                            if (OnShowing != null)
                                OnShowing(this);
                            break;
                        case DisplayableState.shown:
                            if (OnShown != null)
                                OnShown(this);
                            break;
                        case DisplayableState.hidding:
                            if (OnHidding != null)
                                OnHidding(this);
                            break;
                        case DisplayableState.hidden:
                            if (OnHidden != null)
                                OnHidden(this);
                            break;
                    }

                    if (OnStateChanged != null)
                        OnStateChanged(this);
                }
            }
        }

        public bool IsShown { get { return State == DisplayableState.shown; } }
        public bool IsShowing { get { return State == DisplayableState.showing; } }
        public bool IsShownOrShowing { get { return IsShown || IsShowing; } }

        #region lifecycle
        protected void StartShowing()
        {
            State = DisplayableState.showing;
        }

        protected void EndShowing()
        {
            State = DisplayableState.shown;
        }

        /// <summary>
        /// From hidden this raises OnShowing, OnStateChanged, OnShown and OnStateChanged in that
        /// order. From shown it still goes through showing, so the events fire again.
        /// </summary>
        public virtual void InstantShow()
        {
            StartShowing();
            EndShowing();
        }


        protected void StartHidding()
        {
            State = DisplayableState.hidding;
        }
        protected void EndHidding()
        {
            State = DisplayableState.hidden;
        }

        /// <summary>
        /// Mirrors InstantShow: passes through hidding, then ends in hidden, with previousState
        /// left as hidding.
        /// </summary>
        public virtual void InstantHide()
        {
            StartHidding();
            EndHidding();
        }
        #endregion

        public override string ToString()
        {
            return string.Format("{0} State={1} target={2} ", GetType().Name, State, target);
        }

        /// <summary>
        /// Prefixes one tab per depth level; depth 2 gives two tabs before the ToString text.
        /// </summary>
        public virtual string ToDetailedString(int _depth = 0)
        {
            return string.Format("{0}{1}",
                StringExtension.ERepeat("\t", _depth),
                ToString());
        }
    }

    /// <summary>
    /// A displayable handle that allows external user to be in total control of the displayable state changes.
    /// Typically DisplayableState itself launch start/end pair.
    /// </summary>
    public class DisplayableHandle : AbstractDisplayableHandle, IDisplayableWrite, IDisplayable
    {
        /// <summary>
        /// The start and end methods hide the protected base ones with public versions. Nothing
        /// checks the order, so EndShowing called from hidden goes straight to shown without
        /// OnShowing.
        /// </summary>
        public new void StartShowing()
        {
            base.StartShowing();
        }

        public new void EndShowing()
        {
            base.EndShowing();
        }

        public new void StartHidding()
        {
            base.StartHidding();
        }

        public new void EndHidding()
        {
            base.EndHidding();
        }
    }
}

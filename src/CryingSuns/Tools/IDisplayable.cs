/*
 * DisplayableState tracks show and hide progress. IDisplayable starts a transition or performs it
 * instantly, and IDisplayableWrite adds the calls that end a started one.
 */
using UnityEngine.Events;

namespace CryingSuns.Tools
{
    public enum DisplayableState
    {
        unknown, hidden, hidding, shown, showing
    }

    public interface IDisplayable
    {
        void StartShowing();

        void InstantShow();

        void StartHidding();

        void InstantHide();
    }

    public interface IDisplayableWrite : IDisplayable
    {
        void EndShowing();

        void EndHidding();
    }
}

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

    public interface IDisplayableRead
    {
        event UnityAction<AbstractDisplayableHandle> OnShowing;

        event UnityAction<AbstractDisplayableHandle> OnShown;

        event UnityAction<AbstractDisplayableHandle> OnHidding;

        event UnityAction<AbstractDisplayableHandle> OnHidden;

        event UnityAction<AbstractDisplayableHandle> OnStateChanged;

        DisplayableState State { get; }

        bool IsShown { get; }
    }

    public interface IDisplayableWrite : IDisplayable
    {
        void EndShowing();

        void EndHidding();
    }
}

using UnityEngine.Events;

namespace CryingSuns.Tools
{
    public enum DisplayableState
    {
        unknown, hidden, hidding, shown, showing
    }

    public interface IDisplayableWrite : IDisplayable
    {
        void EndShowing();

        void EndHidding();
    }
}

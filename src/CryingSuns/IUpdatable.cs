/*
 * Defines updating driven by an explicit delta time. A removable variant also reports when it
 * should be removed, raises OnRemove and cleans up.
 */
using UnityEngine.Events;

namespace CryingSuns
{
    public interface IUpdatable
    {
        void Update(float _deltaTime);
    }

    public interface IRemovableUpdatable : IUpdatable
    {
        event UnityAction<IRemovableUpdatable> OnRemove;

        bool ShouldBeRemoved { get; }

        void CleanUponRemoval();
    }
}

using UnityEngine;

namespace CryingSuns.Rendering
{
    /// <summary>
    /// Keeps the object at a given rotation in the world, whatever its parents do.
    /// </summary>
    public abstract class AbstractWorldRotationFreezer : MonoBehaviour
    {
        /// <summary>
        /// The rotation the object keeps in the world.
        /// </summary>
        protected abstract Quaternion WorldRotation { get; }

        /// <summary>
        /// Runs in LateUpdate so the rotation is set after every Update this frame that may have
        /// moved or turned the parents.
        /// </summary>
        private void LateUpdate()
        {
            this.transform.rotation = this.WorldRotation;
        }
    }
}

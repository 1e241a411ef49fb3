/*
 * Supplies the base freezer with a fixed world rotation built from serialized Euler angles.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{

    public class WorldRotationFreezer : AbstractWorldRotationFreezer
    {
        [SerializeField]
        private Vector3 rotation;

        protected override Quaternion WorldRotation => Quaternion.Euler(rotation);
    }

}

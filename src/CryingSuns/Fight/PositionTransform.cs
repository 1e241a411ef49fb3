/*
 * Wraps a Transform as an IWithPosition whose Position is its world position converted to fight
 * space, or Vector3.zero when there is no FightController instance or no transform.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
    public struct PositionTransform : IWithPosition
    {
        public Transform transform;

        public Vector3 Position
        {
            get
            {
                // Both checks run on every read.
                if (FightController.Instance != null && transform != null)
                    return FightController.GetFightPosition(transform.position);
                else
                    return Vector3.zero;
            }
        }

        public PositionTransform(Transform _transform)
        {
            transform = _transform;
        }
    }
}

/*
 * Supplies the base freezer with the battlefield world rotation, queried from FightController on
 * every read.
 */
using CryingSuns.Rendering;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class BattlefieldWorldRotationFreezer : AbstractWorldRotationFreezer
    {
        protected override Quaternion WorldRotation { get { return FightController.GetBattlefieldWorldRotation(); } }
    }
}

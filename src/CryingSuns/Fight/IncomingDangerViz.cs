/*
 * Shows one incoming danger at its cell's world position and follows its events. When the danger
 * applies, a root danger spawns impact effects and the display then terminates. Removal also
 * terminates it. Subscriptions made in _Init are undone in _Reset.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class IncomingDangerViz : AbstractAttachable<IncomingDanger>
    {
        [SerializeField]
        private GameObject impactPrefab;

        protected IncomingDanger IncomingDanger => attachedObject;

        /// <summary>
        /// True while a danger is attached and it has not reached its end.
        /// </summary>
        public bool DangerExists => IncomingDanger != null && IncomingDanger.HasReachedEnd == false;

        protected override void _Init()
        {
            if (IncomingDanger != null)
            {
                IncomingDanger.OnDangerApplied += OnDangerAppliedCb;
                IncomingDanger.OnRemove += OnRemove;

                transform.position = FightController.GetWorldPosition(IncomingDanger. Cell.Position);
            }
        }

        protected override void _Refresh() { }

        protected override void _Reset()
        {
            if (IncomingDanger != null)
            {
                IncomingDanger.OnDangerApplied -= OnDangerAppliedCb;
                IncomingDanger.OnRemove -= OnRemove;
            }
        }

        protected virtual void OnDangerAppliedCb(IncomingDanger _danger)
        {
            // Only root dangers spawn impacts. The danger's own prefab and the serialized prefab
            // may both spawn, each at the battlefield rotation.
            if(IncomingDanger.IsRootDanger)
            {
                if (IncomingDanger.ImpactDangerPrefab != null)
                    Instantiate(IncomingDanger.ImpactDangerPrefab, transform.position, FightController.GetBattlefieldWorldRotation());

                if (impactPrefab != null)
                    Instantiate(impactPrefab, transform.position, FightController.GetBattlefieldWorldRotation());
            }
            
            Terminate();
        }

        /// <summary>
        /// Virtual so subclasses can keep the object alive past apply or remove; the base version
        /// destroys it.
        /// </summary>
        protected virtual void Terminate()
        {
            Destroy(gameObject);
        }

        public void OnRemove(IRemovableUpdatable _unused)
        {
            Terminate();
        }
    }
}

/*
 * Base class for components that react to stellar ambiance changes. Subclasses implement the two
 * apply methods and may keep a DOTween transition in ambianceTransitionSequence, which is killed
 * if still active and then released.
 */
using DG.Tweening;
using UnityEngine;

namespace CryingSuns.Space
{
    public abstract class AbstractStellarAmbianceConsumer : MonoBehaviour
    {
        protected Sequence ambianceTransitionSequence;

        public abstract void ApplyStellarLightAmbiance(SystemAmbianceDefinition _ambianceDefinition, SunAmbianceDefinition _sunAmbianceDef, bool _immediate);
        public abstract void ApplyPoiStyle(StellarObjectAmbianceDefinition _ambianceDefinition, bool _immediate);

        /// <summary>
        /// Overrides must call base.OnDestroy so that a running transition is killed along with the
        /// component.
        /// </summary>
        protected virtual void OnDestroy()
        {
            ClearAmbianceTransitionSequence();
        }

        protected void ClearAmbianceTransitionSequence()
        {
            if (ambianceTransitionSequence != null && ambianceTransitionSequence.IsActive())
                ambianceTransitionSequence.Kill();
            ambianceTransitionSequence = null;
        }
    }
}

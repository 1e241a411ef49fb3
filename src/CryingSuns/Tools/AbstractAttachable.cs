using UnityEngine;


namespace CryingSuns.Tools
{
    /// <summary>
    /// The behavior that makes a Unity view Component the representation of an attached object (usually a data model object).
    /// Its main focus is being immune to DestroyObject(), to allow views to keep alive an view until the end of the frame (to play an animation for instance)
    /// Usage: OnEnable > [Awake, TryInit] > Refresh
    /// </summary>
    public abstract class AbstractAttachable<AttachedClass> : MonoBehaviour where AttachedClass : class
    {
        /// <summary>
        /// When set, Update also advances the attached object if it is IUpdatable.
        /// </summary>
        private bool isStubbed = false;

        protected AttachedClass attachedObject;
        public AttachedClass AttachedObject
        {
            get { return attachedObject; }
        }

        private bool wasEnabledAtLeastOnce = false;
        protected bool wasInitialized = false;
        protected bool dying = false;

        protected virtual void Awake()
        {
            wasEnabledAtLeastOnce = true; // OnEnable() can't happen before awake

            // An object attached before Awake is bound here, because AttachTo does nothing until
            // the component has awoken.
            TryInit();
            Refresh();
        }

        public void AttachTo(AttachedClass _objectToAttach, bool _isStubbed = false)
        {
            this.isStubbed = _isStubbed;
            // Unbinds the previous object before the new one replaces it.
            Detach();
            attachedObject = _objectToAttach;
            wasInitialized = false;  // To force re-binding of callbacks
            TryInit();
            Refresh();
        }

        protected abstract void _Init();
        private void TryInit(bool _force = false)
        {
            // _force lets a caller initialize before Awake.
            if (!wasInitialized && (wasEnabledAtLeastOnce || _force))
            {
                _Init();
                wasInitialized = true;
            }
        }

        protected abstract void _Refresh();
        public void Refresh(bool _force = false)
        {
            // No refresh happens once destruction has begun.
            if((wasEnabledAtLeastOnce || _force) && this.gameObject != null && !dying)
            {
                TryInit(_force);
                _Refresh();
            }
        }
        protected abstract void _Reset();
        public void Detach()
        {
            // _Reset runs while the object is still attached, so subclasses can unbind from it.
            _Reset();
            attachedObject = default(AttachedClass);
        }

        protected virtual void Update()
        {
            if (isStubbed && attachedObject is IUpdatable) (attachedObject as IUpdatable).Update(Time.deltaTime);
        }

        protected virtual void OnDestroy()
        {
            // Set before Detach, so refreshes triggered during teardown do nothing.
            dying = true;
            Detach();
        }


    }
}

using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Tools
{
    /// <summary>
    /// An object that can be shown or hidden. Main purpose is being controlled by the UIGroupManager.
    /// You can use a DisplayableHandle to control any GameObject / Component instance to automatically unfold an animation through the UIGroupManager.
    /// </summary>
    public abstract class Displayable : MonoBehaviour
    {
        public UnityAction<Displayable> OnShown;
        public UnityAction<Displayable> OnHidden;

        /// <summary>
        /// Show the displayables with an instant or delayed animation.
        /// All animation Kill() should be treated here !
        /// </summary>
        public abstract void Show();

        /// <summary>
        /// Subclasses call this once their show animation has ended. Listeners receive this
        /// displayable, not a handle.
        /// </summary>
        protected virtual void ShowEnded()
        {
            if (OnShown != null)
                OnShown(this);
        }

        /// <summary>
        /// Hide the displayables with an instant or delayed animation.
        /// All animation Kill() should be treated here !
        /// </summary>
        public abstract void Hide();

        /// <summary>
        /// Subclasses call this once their hide animation has ended. Listeners receive this
        /// displayable.
        /// </summary>
        protected virtual void HideEnded()
        {
            if (OnHidden != null)
                OnHidden(this);
        }
    }
}

/*
 * Keeps a world-space visual at the position of the hex cell object it is attached to and destroys
 * the visual when that object raises OnRemove. The removal handler is added on attach and taken
 * off on detach.
 */
using System.Collections.Generic;
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class HcoViz : AbstractAttachable<HexCellObject>
    {
        public HexCellObject Hco
        {
            get { return attachedObject; }
        }

        [SerializeField]
        private ShieldViz shieldViz;

        [SerializeField]
        private List<GameObject> childrenToIgnoreForOutline;

        public List<GameObject> ChildrenToIgnoreForOutline
        {
            get { return childrenToIgnoreForOutline; }
        }

        /// <summary>
        /// The handler matches the OnRemove signature; its argument is ignored.
        /// </summary>
        public void Remove(IRemovableUpdatable _hco)
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Called when attaching
        /// </summary>
        protected override void _Init()
        {
            // The removal handler and shield visual are set up only when an object is actually
            // attached.
            if (Hco != null)
            {
                Hco.OnRemove += Remove;
                
                if (shieldViz != null)
                {
                    shieldViz.Init(Hco);
                }
            }
        }

        /// <summary>
        /// Called every frame and for every delta rendering time
        /// </summary>
        protected override void _Refresh()
        {
            if (Hco != null)
            {
                // The grid position is converted to world space through the same conversion the
                // overlay uses, so visual and UI stay aligned.
                transform.position = FightController.GetWorldPosition(Hco.Position);
            }
        }

        /// <summary>
        /// Called when detaching
        /// </summary>
        protected override void _Reset()
        {
            if (Hco != null)
            {
                Hco.OnRemove -= Remove;
            }
        }

        protected override void Update()
        {
            base.Update();

            // Refresh is called with false every frame after the base update.
            Refresh(false);
        }
    }
}

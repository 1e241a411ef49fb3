/*
 * Extends the tagged definition base with an inspector-set sprite icon that subclasses may
 * override.
 */
namespace CryingSuns {
    using UnityEngine;

    public abstract class GenericDefinitionWithIcon : GenericDefinition {
        [SerializeField]
        private Sprite icon;

        public virtual Sprite Icon {
            get { return this.icon; }
        }
    }

}

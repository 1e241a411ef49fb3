using UnityEngine;

namespace CryingSuns.Rendering
{
    /// <summary>
    /// A group which process all <see cref="IMaterialPropertyBlockProvider"/> on this game object, providing a <see cref="MaterialPropertyBlock"/> possible
    /// to be commonly consumed by <see cref="MaterialPropertyBlockConsumer"/>.
    /// </summary>
    [ExecuteInEditMode]
    public class MaterialPropertyBlockGroup : MonoBehaviour
    {
        /* PUBLIC MEMBERS */

        public MaterialPropertyBlock Block
        {
            get
            {
                if(Time.frameCount != this.blockFrameIndex)
                {
                    this.ModifyBlock(this.block);
                    this.blockFrameIndex = Time.frameCount;
                }
                return this.block;
            }
        }

        /// <summary>
        /// Lets every provider of the group write its properties into _block.
        /// </summary>
        public void ModifyBlock(MaterialPropertyBlock _block)
        {
            if(this.providers != null)
            {
                foreach(IMaterialPropertyBlockProvider provider in this.providers)
                {
                    provider.ModifyBlock(_block);
                }
            }
        }

        /* PRIVATE MEMBERS */

        private int blockFrameIndex = -1;

        private IMaterialPropertyBlockProvider[] providers;

        private MaterialPropertyBlock block;

        /* PRIVATE METHODS */

        private void Start()
        {
            this.providers = this.GetComponents<IMaterialPropertyBlockProvider>();
            this.block = new MaterialPropertyBlock();
        }
    }
}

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
                // Providers run at most once per frame however many consumers read Block; -1 makes
                // the first read always run them.
                if(Time.frameCount != this.blockFrameIndex)
                {
                    if(this.providers != null)
                    {
                        foreach(IMaterialPropertyBlockProvider provider in this.providers)
                        {
                            provider.ModifyBlock(this.block);
                        }
                    }
                    this.blockFrameIndex = Time.frameCount;
                }
                return this.block;
            }
        }

        /* PRIVATE MEMBERS */

        private int blockFrameIndex = -1;

        private IMaterialPropertyBlockProvider[] providers;

        private MaterialPropertyBlock block;

        /* PRIVATE METHODS */

        private void Start()
        {
            // Providers and block exist only after Start; a read before then returns null and
            // marks the frame, so reads later in that frame also return null.
            this.providers = this.GetComponents<IMaterialPropertyBlockProvider>();
            this.block = new MaterialPropertyBlock();
        }
    }
}

/*
 * Applies the per-frame property block of an assigned MaterialPropertyBlockGroup to this object's
 * renderer in LateUpdate. By default the group's shared block is set directly. With merging on,
 * the renderer's current block is read into a private block, the group's providers write into it,
 * and this component writes too when it implements IMaterialPropertyBlockProvider. The group's
 * Block getter recomputes at most once per frame, so many consumers can share one group.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Rendering
{
    public class MaterialPropertyBlockConsumer : MonoBehaviour
    {
        /* PRIVATE MEMBERS */

        [Header("Material Property Block Consumer")]

        [SerializeField]
        private MaterialPropertyBlockGroup materialPropertyBlockGroup;

        /// <summary>
        /// When true, the group's values are layered over properties already on the renderer
        /// instead of replacing its whole block.
        /// </summary>
        [SerializeField]
        private bool mergeWithExistingBlock;

        private MaterialPropertyBlock block;

        private Renderer cachedRenderer;

        /// <summary>
        /// The lookup runs once: after the first access the cached result, null included, is
        /// returned, so a renderer added later is not seen.
        /// </summary>
        private bool shouldFetchRenderer = true;
        protected virtual Renderer Renderer
        {
            get
            {
                if (this.shouldFetchRenderer)
                {
                    if (this.cachedRenderer == null)
                    {
                        this.cachedRenderer = this.GetComponent<Renderer>();
                    }
                    if (this.cachedRenderer == null)
                    {
                        if (this.materialPropertyBlockGroup != null || this.GetComponent<MaterialPropertyBlockGroup>() == null)
                        {
                            Assert.IsNotNull(this.cachedRenderer, "Renderer is null for " + this.GetType() + " " + this.gameObject.name);
                        }
                    }
                    this.shouldFetchRenderer = false;
                }
                return this.cachedRenderer;
            }
        }

        public virtual bool ShouldConsumeGroupBlock { get { return this.materialPropertyBlockGroup != null; } }

        protected virtual void LateUpdate()
        {
            if (this.ShouldConsumeGroupBlock && this.Renderer != null)
            {
                MaterialPropertyBlock block = this.materialPropertyBlockGroup.Block;
                if(this.mergeWithExistingBlock)
                {
                    if(this.block == null)
                    {
                        this.block = new MaterialPropertyBlock();
                    }
                    this.Renderer.GetPropertyBlock(this.block);
                    this.materialPropertyBlockGroup.ModifyBlock(this.block);
                    if(this is IMaterialPropertyBlockProvider)
                    {
                        (this as IMaterialPropertyBlockProvider).ModifyBlock(this.block);
                    }
                    block = this.block;
                }
                this.Renderer.SetPropertyBlock(block);
            }
        }
    }
}

/*
 * Each LateUpdate binds a render camera's target texture as _MainTex in this renderer's property
 * block, applies the configured sorting layer and order, and scales the object to fill a target
 * camera's orthographic view.
 */
using UnityEngine;

namespace CryingSuns.Rendering
{
    [RequireComponent(typeof(Renderer))]
    public class RenderQuad : MonoBehaviour
    {
        [SerializeField]
        private Camera renderCamera;

        [SerializeField]
        private Camera targetCamera;

        [Header("Sorting")]

        [SerializeField]
        private string sortingLayerName = "Default";

        [SerializeField]
        private int sortingOrder;

        private MaterialPropertyBlock block;

        private Renderer Renderer
        {
            get
            {
                return this.GetComponent<Renderer>();
            }
        }

        private void Start()
        {
            this.block = new MaterialPropertyBlock();
        }

        private void LateUpdate()
        {
            this.Renderer.sortingLayerName = this.sortingLayerName;
            this.Renderer.sortingOrder = this.sortingOrder;
            this.Renderer.GetPropertyBlock(this.block);
            this.block.SetTexture("_MainTex", this.renderCamera.targetTexture);
            this.Renderer.SetPropertyBlock(this.block);
            // Width is size*aspect*2 and height size*2, so size 5.4 at 16:9 gives 19.2 by 10.8; z
            // scale is 0.
            this.transform.localScale = new Vector3(this.targetCamera.orthographicSize * this.targetCamera.aspect * 2f, this.targetCamera.orthographicSize * 2, 0);
        }
    }
}

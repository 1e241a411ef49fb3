/*
 * Swaps the SpriteRenderer sprite on this GameObject between an intact and a destroyed version.
 * Start shows the intact sprite and, when an illumination sprite is set, feeds its texture to the
 * material's _IlluminationTex.
 */
namespace CryingSuns.Fight
{
    using UnityEngine;
    using UnityEngine.UI;

    public class SquadronSpriteChanger : MonoBehaviour
    {
        [SerializeField] private Sprite intactSprite;
        [SerializeField] private Sprite destroyedSprite;
        [SerializeField] private Sprite illuminationSprite = null;

        void Start()
        {
            this.ChangeToIntactSprite();
            if (illuminationSprite != null)
            {
                // Renderer.material returns this renderer's own material instance, so the texture
                // change does not spread to other renderers sharing the asset.
                var material = this.GetComponent<SpriteRenderer>().material;
                material.SetTexture("_IlluminationTex", illuminationSprite.texture);
            }
        }

        public void ChangeToIntactSprite()
        {
            this.gameObject.SetActive(true);
            this.GetComponent<SpriteRenderer>().sprite = this.intactSprite;
        }
        /// <summary>
        /// Without a destroyed sprite, the object is hidden instead. ChangeToIntactSprite
        /// reactivates it.
        /// </summary>
        public void ChangeToDestroyedSprite()
        {
            if (this.destroyedSprite != null)
            {
                this.GetComponent<SpriteRenderer>().sprite = this.destroyedSprite;
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}

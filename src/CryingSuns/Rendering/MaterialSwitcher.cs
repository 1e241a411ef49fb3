/*
 * Switches a RawImage between a boss material and colour pair and a default pair, using two public
 * methods and no other state. The RawImage on the same object is looked up on first use and
 * cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Rendering
{
    public class MaterialSwitcher : MonoBehaviour
    {
        [SerializeField]
        private Material holoPodBossMaterial;

        [SerializeField]
        private Material holoPodDefaultMaterial;

        [SerializeField]
        private Color holoPodBossColor;

        [SerializeField]
        private Color holoPodDefaultColor;

        private RawImage holoImage;

        private RawImage HoloImage
        {
            get
            {
                if(this.holoImage == null)
                {
                    this.holoImage = this.GetComponent<RawImage>();
                }
                return this.holoImage;
            }
        }

        /// <summary>
        /// Material and colour always change together, so a boss material never shows with the
        /// default tint.
        /// </summary>
        public void SetBossMaterial()
        {
            this.HoloImage.material = this.holoPodBossMaterial;
            this.HoloImage.color = this.holoPodBossColor;
        }

        public void ResetMaterial()
        {
            this.HoloImage.material = this.holoPodDefaultMaterial;
            this.HoloImage.color = this.holoPodDefaultColor;
        }
    }
}

/*
 * Feeds the owning CanvasGroup's alpha into the image material's "_Multiplier" property, so the
 * shader fades along with its group. Update marks the sibling Image's material dirty every frame,
 * which makes the Graphic ask GetModifiedMaterial again.
 */
using CryingSuns.Outcomes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CryingSuns.Achievements;
using CryingSuns.Expedition;
using CryingSuns.Tools;
using DG.Tweening;


namespace CryingSuns.Dialogs
{
    public class DialogBackgroundBlurManager : MonoBehaviour, IMaterialModifier
    {
        CanvasGroup group;
        Material modifiedMaterial;

        public void Init(CanvasGroup _group)
        {
            group = _group;
        }

        void Update()
        {
            Graphic _imageGraphic = GetComponent<Image>() as Graphic;
            _imageGraphic.SetMaterialDirty();
        }


        public Material GetModifiedMaterial(Material baseMaterial)
        {

            // Until Init supplies a group, the base material passes through unchanged.
            if (group == null)
            {
                return baseMaterial;
            }

            if (modifiedMaterial == null)
            {
                modifiedMaterial = new Material(baseMaterial);
            }
            else
            {
                // The clone is made once, then refreshed from the base on each call, so base edits
                // still reach it before the alpha is written.
                modifiedMaterial.CopyPropertiesFromMaterial(baseMaterial);
            }

            modifiedMaterial.SetFloat("_Multiplier", group.alpha);

            return modifiedMaterial;
        }
    }
}

/*
 * Sets one upgrade pip to one of three looks: lit, unlit, or locked with a cross, each coloured
 * from the shared colour configuration.
 */
using UnityEngine;
using UnityEngine.UI;

using CryingSuns.Tools;

namespace CryingSuns.PlayerStatus {
    public class UpgradeUnitUI : MonoBehaviour {
        [SerializeField] Sprite offSprite;
        [SerializeField] Sprite onSprite;
        [SerializeField] Image spriteImage;
        [SerializeField] Image crossImage;

        public void Activate() {
            crossImage.gameObject.SetActive(false);
            spriteImage.sprite = onSprite;
            spriteImage.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0.75f);
        }

        public void Deactivate() {
            crossImage.gameObject.SetActive(false);
            spriteImage.sprite = offSprite;
            spriteImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
        }

        /// <summary>
        /// Each method sets the cross visibility, sprite and image colour itself, so states can be
        /// switched in any order. Lock darkens the primary colour by 0.5 for both the cross and the
        /// sprite.
        /// </summary>
        public void Lock() {
            crossImage.gameObject.SetActive(true);
            spriteImage.sprite = offSprite;
            crossImage.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EDarken(0.5f);
            spriteImage.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EDarken(0.5f);
        }
    }
}

/*
 * Fills one fight-modifier row. It replaces the row's icon with a newly created icon prefab found
 * by key, sets the description, and tints the row with the positive or negative color from the
 * colors configuration.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.PlayerStatus;
using CryingSuns.Fight;


namespace CryingSuns.UI
{
    public class FightModifierItemUI : MonoBehaviour
    {
        [SerializeField] private RectTransform iconHolder = default(RectTransform);
        [SerializeField] private TMP_Text descriptionText = default(TMP_Text);
        [SerializeField] private Image backgroundImage = default(Image);
        [SerializeField] private Image iconBackgroundImage = default(Image);

        public void Refresh(string _iconKey, string _text, bool _isPositive)
        {
            // Clearing first means a row can be refreshed many times without icons piling up.
            this.iconHolder.DestroyChildren();

            GameConfig.Definitions.Prefabs.Instantiate<IconPrefab>(_iconKey, this.iconHolder).SetExpanded();
            this.descriptionText.text = _text;

            ColorsConfiguration _colorsConfig = GameConfig.Configuration.ColorsConfiguration;
            if (_isPositive)
            {
                // The row background gets the chosen color at 0.25 alpha and the icon background
                // gets it at 0.5; the negative branch uses the same two alphas.
                this.backgroundImage.color = _colorsConfig.DefaultPositive.EWithAlpha(0.25f);
                this.iconBackgroundImage.color = _colorsConfig.DefaultPositive.EWithAlpha(0.5f);

            }
            else
            {
                this.backgroundImage.color = _colorsConfig.DefaultNegative.EWithAlpha(0.25f);
                this.iconBackgroundImage.color = _colorsConfig.DefaultNegative.EWithAlpha(0.5f);
            }
        }
    }
}

/*
 * Draws one hex cell of a range overlay. ChangeState picks the background image (big or small), a
 * colour from the game's colour configuration and an icon for the given cell state. For cruiser
 * and battleship-weapon states that come with a gabarit item, a helper then replaces the
 * background alpha and shows a damage figure, read from the per-range damage array at the item's
 * range. Label shows or hides the legend text, and disabling the object clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using CryingSuns.Tools;
using TMPro;

namespace CryingSuns.Fight
{
    public class HexGabaritCellUI : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI legendText;

        [SerializeField]
        private TextMeshProUGUI dpsText;

        [SerializeField]
        private Sprite noActionPossibleLogo;

        [SerializeField]
        private Sprite standardBSWeapon;

        [SerializeField]
        private Sprite persistantBSWeapon;

        [SerializeField]
        private Sprite healIcon;

        [SerializeField]
        private Sprite damagesPerSeconde;

        [SerializeField]
        private Sprite deployLogo;

        [SerializeField]
        private Sprite teleportLogo;

        [SerializeField]
        private Image logoSlot;

        [SerializeField]
        private Image smallBackgroundImage;

        [SerializeField]
        private Image bigBackgroundImage;

        private Color defaultColor;

        /// <summary>
        /// Write-only: a null or empty value hides the legend object and any other text shows it.
        /// Nothing happens when legendText is not assigned.
        /// </summary>
        public string Label
        {
            set
            {
                if (legendText != null)
                {
                    legendText.text = value;
                    legendText.gameObject.SetActive(!string.IsNullOrEmpty(value));
                }
            }
        }

        /// <summary>
        /// A cell that its owner deactivates and later re-enables comes back with no legend until
        /// Label is set again.
        /// </summary>
        private void OnDisable()
        {
            Label = "";
        }

        /// <summary>
        /// _hgi and _dpsByRange are used only by the cruiser and weapon states, and _dpsByRange
        /// must be non-null whenever _hgi is passed for those states. _forcedIcon, when set,
        /// replaces the state's default sprite in every case.
        /// </summary>
        public void ChangeState(HexGabaritCellState _newState, HexGabarit.HexGabaritItem? _hgi = null, float[] _dpsByRange = null, Sprite _forcedIcon = null)
        {
            // Chooses at the end which of the two backgrounds is visible. Deploy, both weapon
            // states and Heal set it; every other state leaves the big background showing.
            bool useSmallBackgroundIfTrue = false;
            // Logo and damage text start hidden on every call, so nothing from the previous state
            // stays visible in a state that does not turn them back on.
            logoSlot.gameObject.SetActive(false);
            dpsText.gameObject.SetActive(false);
            // Only the states that call a per-range helper read this colour back, so the black
            // default is never drawn.
            Color backgroundColor = Color.black;

            switch (_newState)
            {
                case HexGabaritCellState.Teleport:
                    bigBackgroundImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(0.15f);
                    logoSlot.gameObject.SetActive(true);
                    logoSlot.sprite = _forcedIcon != null ? _forcedIcon : teleportLogo;
                    break;
                case HexGabaritCellState.NoEffect:
                    bigBackgroundImage.color = GameConfig.Configuration.ColorsConfiguration.NoEffectRangeBackground;
                    logoSlot.gameObject.SetActive(true);
                    logoSlot.sprite = _forcedIcon != null ? _forcedIcon : noActionPossibleLogo;
                    break;
                case HexGabaritCellState.AllyCruiserRange:
                    backgroundColor = GameConfig.Configuration.ColorsConfiguration.AllyCruiserRangeBackground;
                    bigBackgroundImage.color = backgroundColor;
                    logoSlot.gameObject.SetActive(true);
                    logoSlot.sprite = _forcedIcon != null ? _forcedIcon : damagesPerSeconde;
                    // Without an item the cell keeps the full configured colour and icon. With
                    // one, the helper overrides the alpha and hides the icon again when the damage
                    // at that range is not above zero.
                    if (_hgi != null)
                    {
                        ChangeHexGabaritCellForUnit(backgroundColor, _hgi.Value, _dpsByRange);
                    }
                    break;
                case HexGabaritCellState.EnemyCruiserRange:
                    backgroundColor = GameConfig.Configuration.ColorsConfiguration.EnemyCruiserRangeBackground;
                    bigBackgroundImage.color = backgroundColor;
                    logoSlot.gameObject.SetActive(true);
                    logoSlot.sprite = _forcedIcon != null ? _forcedIcon : damagesPerSeconde;
                    if (_hgi != null)
                    {
                        ChangeHexGabaritCellForUnit(backgroundColor, _hgi.Value, _dpsByRange);
                    }
                    break;
                case HexGabaritCellState.Deploy:
                    useSmallBackgroundIfTrue = true;
                    smallBackgroundImage.color = GameConfig.Configuration.ColorsConfiguration.DeployRangeBackground;
                    logoSlot.gameObject.SetActive(true);
                    logoSlot.sprite = _forcedIcon != null ? _forcedIcon : deployLogo;
                    break;
                case HexGabaritCellState.StandardBSWeapon:
                    useSmallBackgroundIfTrue = true;
                    backgroundColor = GameConfig.Configuration.ColorsConfiguration.StandardBSWeaponRangeBackground;
                    smallBackgroundImage.color = backgroundColor;
                    logoSlot.gameObject.SetActive(true);
                    logoSlot.sprite = _forcedIcon != null ? _forcedIcon : standardBSWeapon;
                    if (_hgi != null)
                    {
                        ChangeHexGabaritCellForWeapon(backgroundColor, _hgi.Value, _dpsByRange);
                    }
                    break;
                case HexGabaritCellState.PersistantBSWeapon:
                    useSmallBackgroundIfTrue = true;
                    // The persistent weapon reuses the standard weapon background colour; only its
                    // default icon differs.
                    backgroundColor = GameConfig.Configuration.ColorsConfiguration.StandardBSWeaponRangeBackground;
                    smallBackgroundImage.color = backgroundColor;
                    logoSlot.gameObject.SetActive(true);
                    logoSlot.sprite = _forcedIcon != null ? _forcedIcon : persistantBSWeapon;
                    if (_hgi != null)
                    {
                        ChangeHexGabaritCellForWeapon(backgroundColor, _hgi.Value, _dpsByRange);
                    }
                    break;
                case HexGabaritCellState.Heal:
                    useSmallBackgroundIfTrue = true;
                    backgroundColor = GameConfig.Configuration.ColorsConfiguration.DefaultPositive.EWithAlpha(0.3f);
                    smallBackgroundImage.color = backgroundColor;
                    logoSlot.gameObject.SetActive(true);
                    logoSlot.sprite = _forcedIcon != null ? _forcedIcon : healIcon;
                    break;
                // An unlisted state only logs a warning. The logo stays hidden and the big
                // background stays active with whatever colour it had before.
                default:
                    Debug.LogWarningFormat("Unkown Gabarit Cell State: " + _newState.ToString());
                    break;
            }

            // Exactly one of the two backgrounds is active after each call.
            smallBackgroundImage.gameObject.SetActive(useSmallBackgroundIfTrue);
            bigBackgroundImage.gameObject.SetActive(!useSmallBackgroundIfTrue);
        }

        /// <summary>
        /// Reads the damage at index _hgi.Range and uses it only to set the text and visibility;
        /// the alpha depends on range alone: 0.5 at range 0 and 0.25 elsewhere. For example, range
        /// 2 with [30, 30, 30] shows the value 30 on a quarter-opaque small background.
        /// </summary>
        private void ChangeHexGabaritCellForWeapon(Color _cellColor, HexGabarit.HexGabaritItem _hgi, float[] _dpsByRange)
        {
            if (_dpsByRange.Length > _hgi.Range)
            {
                var alpha = _hgi.Range == 0 ? 0.5f : 0.25f;
                var color = _cellColor.EWithAlpha(alpha);
                dpsText.text = _dpsByRange[_hgi.Range].ERoundStr(0);
                // A damage of zero or less hides both the number and the icon while keeping the
                // tinted background.
                bool isActionPossible = _dpsByRange[_hgi.Range] > 0;
                dpsText.gameObject.SetActive(isActionPossible);
                logoSlot.gameObject.SetActive(isActionPossible);
                smallBackgroundImage.color = color;
            }
            else
            {
                // When the array is too short for the item's range, the assertion fails, and the
                // cell keeps the colour and icon ChangeState already set.
                UnityEngine.Assertions.Assert.IsFalse(true, "ChangeHexGabaritCellForUnit " + _dpsByRange.EToReadableString() + " should have a length of at least " + _hgi.Range);
            }

        }

        /// <summary>
        /// Unlike the weapon helper, this scales the big background's alpha with the damage at this
        /// range relative to the highest damage over all ranges, and it prints one decimal instead
        /// of none.
        /// </summary>
        private void ChangeHexGabaritCellForUnit(Color _cellColor, HexGabarit.HexGabaritItem _hgi, float[] _dpsByRange)
        {
            if (_dpsByRange.Length > _hgi.Range)
            {
                // Gives an alpha between 0.25 and 0.5. For example, [10, 20, 40] at range 1 gives
                // 0.25 + (20 / 40) * 0.25 = 0.375, and the range with the highest damage gets 0.5.
                var alpha = 0.25f + (_dpsByRange[_hgi.Range] / _dpsByRange.Max()) * 0.25f;
                var color = _cellColor.EWithAlpha(alpha);
                dpsText.text = _dpsByRange[_hgi.Range].ERoundStr(1);
                bool isActionPossible = _dpsByRange[_hgi.Range] > 0;
                dpsText.gameObject.SetActive(isActionPossible);
                logoSlot.gameObject.SetActive(isActionPossible);
                bigBackgroundImage.color = color;
            }
            else
            {
                UnityEngine.Assertions.Assert.IsFalse(true, "ChangeHexGabaritCellForUnit " + _dpsByRange.EToReadableString() + " should have a length of at least " + _hgi.Range);
            }

        }
    }
}

/*
 * Renders one ability widget: an icon, optional title and description texts, a team-tinted
 * background, and a radial timer for timed abilities. Init stores the ability name, fills the
 * visuals and starts the timer full at the ability's delay. RefreshTimer can then be called
 * repeatedly to update the fill and the countdown text. Reset clears the icon and texts but leaves
 * the timer and background as they are. Title, description, background and timer container are
 * checked for null before use.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CryingSuns.Tools;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Fight
{
    public class AbilityViz : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI description;

        [SerializeField] private Image backgroundImage;

        [SerializeField] private Image timerContainer;
        [SerializeField] private Image timerPercent;
        [SerializeField] private TextMeshProUGUI timerText;

        private HcoAbilityName hcoAbilityName;
        public HcoAbilityName HcoAbilityName => hcoAbilityName;

        public void Init(HcoAbilityName _name, PlayerStatus.Team _team, SquadronDefinition _def)
        {
            hcoAbilityName = _name;
            icon.gameObject.SetActive(true);
            icon.sprite = _name.GetIcon();

            if(title != null) title.text = _name.GetTranslatedName();
            if (description != null) description.text = _name.GetTranslatedDescription(_def);

            RefreshFromTeam(_team);
            if (timerContainer != null)
            {
                if (!hcoAbilityName.IsTimed())
                {
                    timerContainer.gameObject.SetActive(false);
                }
                else
                {
                    timerContainer.gameObject.SetActive(true);
                    // The timer starts full (percent 1), showing the ability's whole delay.
                    RefreshTimer(1, hcoAbilityName.Delay());
                }
            }
        }

        public void RefreshTimer(float _percent, float _seconds)
        {
            if (timerContainer != null)
            {
                string seconds = "";
                // Under ten seconds the countdown keeps one decimal, e.g. 7.46 shows as 7.5. Ten
                // seconds or more go through ERoundStr with no decimals.
                if (_seconds < 10f)
                {
                    seconds = _seconds.ToString("0.0");
                }
                else
                {
                    seconds = _seconds.ERoundStr(0);
                }
                // This shows the container even if Init hid it for a non-timed ability.
                timerContainer.gameObject.SetActive(true);
                // The fill covers at most three quarters of the image: percent 1 gives 0.75 and
                // percent 0.5 gives 0.375.
                timerPercent.fillAmount = 0.75f * _percent;
                timerText.text = seconds;
            }
        }

        private void RefreshFromTeam(PlayerStatus.Team _team)
        {
            if (backgroundImage != null)
            {
                // The background takes the team colour at half opacity.
                backgroundImage.color = _team.GetTeamColor().EWithAlpha(0.5f);
            }
        }

        public void Reset()
        {
            // The stored ability name, background and timer keep their last values.
            icon.sprite = null;
            icon.gameObject.SetActive(false);
            if (title != null) title.text = "";
            if (description != null) description.text = "";
        }
    }
}

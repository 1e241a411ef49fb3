/*
 * Builds an officer card showing the portrait, a name coloured by tier, the job, the ability and
 * the rooms it boosts, a hull bar, status indicators, a skill grid and a tier icon. AttachTo does
 * all the setup and moves event subscriptions from the previous officer to the new one, so life
 * changes, heals and damage keep the hull and status parts current. Update polls the out-of-combat
 * state and rescales the portrait every frame. SetSkillsVisibility overrides the default rule in
 * AreSkillsVisible.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tools;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Audio;

namespace CryingSuns.UI
{
    public class OfficerInfoUI : MonoBehaviour
    {
        /// <summary>
        /// Hull bar thresholds on the life fraction: above SECOND_TIER uses the positive colour,
        /// below FIRST_TIER the danger colour, and anything in between, both ends included, the
        /// broken colour.
        /// </summary>
        private const float FIRST_TIER = .33f;
        private const float SECOND_TIER = .66f;

        [SerializeField] private Transform officerVizHolder;
        [SerializeField] private Transform tierIconHolder;
        [SerializeField] private TMP_Text officerNameTMP;
        [SerializeField] private TMP_Text officerJobTMP;
        [SerializeField] private TMP_Text officerHullTMP;
        [SerializeField] private Image officerHullBarImage;
        [SerializeField] private GameObject officerHealth;
        [SerializeField] private GameObject specialOfficerInfo;
        [SerializeField] private GameObject outOfCombatIcon;
        [SerializeField] private GameObject incapacitatedIndicator;

        [SerializeField] private Image abilityIcon;
        [SerializeField] private TMP_Text abilityName;
        [SerializeField] private TMP_Text officerAbilityDescriptionTMP;
        [SerializeField] private Tooltip officerAbilityDescriptionTooltip;
        [SerializeField] private Image abilityHullRoomIcon;
        [SerializeField] private Image abilitySquadronRoomIcon;
        [SerializeField] private Image abilityWeaponRoomIcon;

        [SerializeField] private OfficerSkillsGrid officerSkillGrid;

        /// <summary>
        /// Team the card is drawn for, which can differ from the officer's own team; it drives
        /// skill visibility and the skill grid colours.
        /// </summary>
        private Team teamOverwrite;
        private CharacterBehaviour officerViz;
        /// <summary>
        /// Null until SetSkillsVisibility is called; after that its value replaces the default rule
        /// and is never cleared by this class.
        /// </summary>
        private bool? skillVisibility = null;

        /// <summary>
        /// Example: during a fight with teamOverwrite set to enemy and no override, skills are
        /// hidden; outside a fight, any attached officer shows them.
        /// </summary>
        public bool AreSkillsVisible =>
            skillVisibility != null ?
            (bool)skillVisibility :
            unit != null && (!GameState.IsInFight || teamOverwrite == Team.player);
        private IOfficer unit;

        public void AttachTo(IOfficer _unit, Team _teamOverwrite)
        {
            teamOverwrite = _teamOverwrite;

            // Handlers on the previous officer are removed before switching; otherwise the card
            // would keep following the old officer too.
            if (unit != null && unit is OfficerState os)
            {
                os.OnHealed -= UpdateOfficerStatus;
                os.OnDamaged -= UpdateOfficerStatus;
            }
            if(unit != null)
                unit.OnLifeChanged -= OnLifeChangedCb;
            unit = _unit;
            unit.OnLifeChanged += OnLifeChangedCb;
            UpdateOfficerStatus(unit);
            OfficerDefinition officerDefinition = unit.GetDefinition();
            officerNameTMP.text = officerDefinition.I18nName;
            // Tier is read as a tag string, and only the exact value "2" gets the primary colour;
            // any other value uses the neutral colour.
            bool isTier2 = officerDefinition.GetTagValue("tier") == "2";
            bool isSpecialOfficer = officerDefinition.HasTag("unlockable");
            if (specialOfficerInfo != null)
            {
                specialOfficerInfo.SetActive(isSpecialOfficer);
            }
            if (isTier2)
            {
                officerNameTMP.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
            }
            else
            {
                officerNameTMP.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
            }


            officerJobTMP.text = i18n.t($"cs.officer.job.{i18n.SanitizeKeyPart(unit.Job.ToString())}.name");
            officerAbilityDescriptionTMP.text = officerDefinition.OfficerAbillity.GetDescription();
            if (officerAbilityDescriptionTooltip != null)
            {
                // Forces TextMesh Pro to lay out the new text now, so isTextTruncated reflects it
                // within this same call. Truncated text enables the tooltip with the full text;
                // otherwise the tooltip component is destroyed, and once it is gone Unity's null
                // check skips this block on later attaches.
                officerAbilityDescriptionTMP.ForceMeshUpdate();
                if (officerAbilityDescriptionTMP.isTextTruncated)
                {
                    officerAbilityDescriptionTooltip.enabled = true;
                    officerAbilityDescriptionTooltip.SetTranslatedText(officerAbilityDescriptionTMP.text);
                }
                else
                    Destroy(officerAbilityDescriptionTooltip);
            }
            abilityIcon.sprite = officerDefinition.OfficerAbillity.GetIcon();
            abilityName.text = officerDefinition.OfficerAbillity.GetName();
            ColorsConfiguration colorsConfig = GameConfig.Configuration.ColorsConfiguration;
            // Each room icon is full neutral when the ability boosts that room and darkened
            // otherwise.
            abilityHullRoomIcon.color = officerDefinition.OfficerAbillity.IsBoostingRoom(BattleshipRoom.Hull) ? colorsConfig.DefaultNeutral : colorsConfig.DefaultNeutral.EDarken(1f, .5f);
            abilitySquadronRoomIcon.color = officerDefinition.OfficerAbillity.IsBoostingRoom(BattleshipRoom.Squadrons) ? colorsConfig.DefaultNeutral : colorsConfig.DefaultNeutral.EDarken(1f, .5f);
            abilityWeaponRoomIcon.color = officerDefinition.OfficerAbillity.IsBoostingRoom(BattleshipRoom.Weapons) ? colorsConfig.DefaultNeutral : colorsConfig.DefaultNeutral.EDarken(1f, .5f);

            SetOfficerViz();

            if (unit is OfficerState)
            {
                OfficerState officerState = unit as OfficerState;
                officerState.OnHealed += UpdateOfficerStatus;
                officerState.OnDamaged += UpdateOfficerStatus;
            }
            // When skills are not visible, the grid is simply deactivated; when they are, the
            // skills are loaded with the card's team colours.
            if (AreSkillsVisible)
                officerSkillGrid.LoadSkills(_unit.Skills, teamOverwrite);
            else
                officerSkillGrid.gameObject.SetActive(false);
            

            officerHullTMP.text = _unit.Life + "/" + officerDefinition.Life;
            UpdateHullBarImage(_unit.Life / officerDefinition.Life);

            UpdateAvailability();
            
            var tierDefinition = officerDefinition.GetTierIconPrefab();
            // Old tier icons are cleared first so that re-attaching never stacks icons; an officer
            // without a tier prefab ends up with none.
            if (tierIconHolder != null)
                tierIconHolder.DestroyChildren();
            if (tierDefinition != null && tierIconHolder != null)
            {
                tierDefinition.InstantiateIn<IconPrefab>(tierIconHolder);
            }


        }

        private void SetOfficerViz()
        {
            var isSimulated = Fight.Battlefield.Instance != null ? Fight.Battlefield.Instance.GetBattleship(unit.Team).BattleshipState.BattleshipDef.IsAutomated : false; 
            // Outside a fight there is no Battlefield instance, so the officer counts as not
            // simulated. Enemy officers on an automated battleship get no portrait, name or job.
            // Every other case re-enables these elements, because a previous attach may have
            // hidden them.
            if (unit.Team == Team.enemy && isSimulated)
            {
                officerVizHolder.parent.gameObject.SetActive(false);
                officerNameTMP.gameObject.SetActive(false);
                officerJobTMP.gameObject.SetActive(false);
                return;
            }
            officerVizHolder.parent.gameObject.SetActive(true);
            officerNameTMP.gameObject.SetActive(true);
            officerJobTMP.gameObject.SetActive(true);

            OfficerDefinition officerDef = unit.GetDefinition();
            // The old portrait is destroyed before a new one is instantiated, so repeated attaches
            // keep a single character in the holder.
            officerVizHolder.DestroyChildren();
            officerViz = officerDef.InstantiateInCanvas(officerVizHolder);
            // Scale is 0.55 times the holder height divided by 122; a holder 244 units tall gives
            // a scale of 1.1.
            officerViz.transform.localScale = Vector3.one * (.55f * ((officerVizHolder as RectTransform).rect.height / 122f)); 
        }

        private void UpdateAvailability()
        {
            // Only deployable officers can show the out-of-combat icon; any other unit hides it.
            if (unit != null && unit is DeployableOfficer)
            {
                var deployableOfficer = unit as DeployableOfficer;
                outOfCombatIcon.SetActive(deployableOfficer.DeployableState.IsOutOfCombat);
            }
            else
                outOfCombatIcon.SetActive(false);
        }

        /// <summary>
        /// Runs each frame: the out-of-combat state is polled rather than event driven, and the
        /// portrait scale follows any change in holder height.
        /// </summary>
        private void Update()
        {
            UpdateAvailability();
            if(officerViz != null)
                officerViz.transform.localScale = Vector3.one * (.55f*((officerVizHolder as RectTransform).rect.height / 122f)); 
        }

        private void OnDestroy()
        {
            officerSkillGrid.HideToolTip();
            if (unit != null && unit is OfficerState)
            {
                OfficerState os = unit as OfficerState;
                os.OnHealed -= UpdateOfficerStatus;
                os.OnDamaged -= UpdateOfficerStatus;
            }
            if (unit != null)
                unit.OnLifeChanged -= OnLifeChangedCb;
        }

        public void UpdateOfficerStatus(IOfficer _unit)
        {
            // The health block only appears for damaged officers, and the incapacitated marker
            // only when an officer is damaged with life at exactly zero.
            officerHealth.SetActive(_unit.Damaged);
            incapacitatedIndicator.SetActive(_unit.Damaged && _unit.Life == 0);
        }

        private void OnLifeChangedCb(IOfficer _officer, float _deltaLife)
        {
            UpdateHullBarImage(_officer.Life / _officer.GetDefinition().Life);
            officerHullTMP.text = _officer.Life + "/" + _officer.GetDefinition().Life;
        }

        public void UpdateHullBarImage(float _fillPercent)
        {
            officerHullBarImage.fillAmount = _fillPercent;

            // Example: 0.8 gives the positive colour, 0.5 the broken colour and 0.2 the danger
            // colour.
            if (_fillPercent > SECOND_TIER)
            {
                officerHullBarImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
            }
            else if (_fillPercent < FIRST_TIER)
            {
                officerHullBarImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultDanger;
            }
            else
            {
                officerHullBarImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultBroken;
            }
        }

        public void SetSkillsVisibility(bool _visible)
        {
            // Overrides AreSkillsVisible for this call and every later AttachTo, and reloads the
            // skills right away when an officer is attached.
            skillVisibility = _visible;
            officerSkillGrid.gameObject.SetActive((bool)skillVisibility);
            if (unit != null)
                officerSkillGrid.LoadSkills(unit.Skills, teamOverwrite);
        }
    }
}

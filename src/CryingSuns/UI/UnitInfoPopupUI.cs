/*
 * Fills a hover popup for any hovered game object by switching on its runtime type and activating
 * the one matching info view. Fill first deactivates every view and resets the tracking flags,
 * then sends the object to a typed overload, then recolors the background and border. The flags
 * record which views registered listeners or squadrons, so Hide releases each of them once. The
 * team used for colors comes from a settable override first, then from the linked object when it
 * has a team.
 */
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.UITools;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.UI {
    public class UnitInfoPopupUI : PopupUI<object> {

        [SerializeField] Image background             = null;
        [SerializeField] Image border                 = null;
        [SerializeField] WeaponInfoUI  weaponInfoUI   = null;
        [SerializeField] OfficerInfoUI officerInfoUI  = null;
        [SerializeField] SquadronInfoUI squadronInfoUI = null;
        [SerializeField] CriticalInfoPanelUI  criticalInfoUI         = null;
        [SerializeField] BossSuperPowerInfoUI bossSuperPowerInfoUI = null;
        [SerializeField] AuxiliarySystemInfoUI auxSystemInfoUI       = null;
        [SerializeField] DefaultInfoUI         defaultInfoUI           = null;
        /// <summary>
        /// Optional views: DeactivateEveryPopupUI skips the ones left unassigned, but each typed
        /// Fill expects its own view to be assigned.
        /// </summary>
        [SerializeField] AdditionnalInfoUI     additionnalInfoUI       = null;

        /// <summary>
        /// Turned off on every Fill; nothing shown here turns it back on.
        /// </summary>
        [SerializeField] GameObject absorbShieldInfoUI = null;  // Specific info UI for extra info

        /// <summary>
        /// Object from the last Fill. Team, IsLinkedTo and RefreshColors read it.
        /// </summary>
        object linkedObject = null;

        /// <summary>
        /// Any value other than none takes priority over the linked object's own team.
        /// </summary>
        [SerializeField] Team teamOverwrite = Team.none;

        ///<summary>Team the linkedObject is part of. Used to determine color to use for the info display.</summary>
        public Team Team {
            get{
                // Example: with no override and a linked object that is not ITeamed, the result
                // stays none.
                Team result = Team.none;
                if(teamOverwrite != Team.none)
                {
                    result = teamOverwrite;
                }
                else if(linkedObject is ITeamed)
                {
                    result = (linkedObject as ITeamed).Team;
                }
                return result;
            }
        }

        /// <summary>
        /// Reference comparison through the interface. If the linked object is not an IHoverable,
        /// the cast gives null, so only a null argument matches.
        /// </summary>
        public bool IsLinkedTo(IHoverable _deployable){
            IHoverable linkedObj = (linkedObject as IHoverable);
            return linkedObj == _deployable;
        }

        ///<summary>Quantum overrides Team value but uses the originalTeam for color display.
        /// Works for abilities displayed by units as well.</summary>
        public void SetTeamOverride(Team _team)
        {
            // This must be set before Fill, because the officer view receives Team during Fill and
            // the colors are computed at the end of Fill.
            teamOverwrite = _team;
        }

        IBattleshipProp linkedBattleshipProp = null;

        /// <summary>
        /// True only when the matching view was attached by the current Fill and still needs to be
        /// released in Hide.
        /// </summary>
        bool squadronUIDisplayed = false;
        bool defaultUIDisplayed  = false;
        bool additionnalUIDisplayed = false;

        public override void Fill(object _unit) {
            linkedObject = _unit;
            
            // Every view is turned off and the flags are reset first, so only the view chosen by
            // this Fill remains visible.
            DeactivateEveryPopupUI();
            squadronUIDisplayed = false;
            defaultUIDisplayed  = false;
            additionnalUIDisplayed = false;
            
            // The first matching type wins, in this order. For example, an object that is both an
            // ISquadron and an IWithInfo gets the squadron view, and IWithInfo serves as the
            // fallback.
            if (_unit is IBattleshipWeapon) {
                this.Fill(_unit as IBattleshipWeapon);
            }
            else if (_unit is IOfficer) {
                this.Fill(_unit as IOfficer);
            }
            else if (_unit is ISquadron) {
                this.squadronUIDisplayed = true;
                this.Fill(_unit as ISquadron);
            }
            else if (_unit is CriticalEffect) {
                this.Fill(_unit as CriticalEffect);
            }
            else if (_unit is IAuxiliarySystem) {
                this.Fill(_unit as IAuxiliarySystem);
            }
            else if(_unit is BossSuperPower) {
                this.Fill(_unit as BossSuperPower);
            }
            else if (_unit is IWithInfo) {
                this.defaultUIDisplayed = true;
                this.Fill(_unit as IWithInfo);
            }
            else {
                // Unknown types hide the popup; colors are still refreshed below using Team.
                this.Hide();
            }

            RefreshColors();
        }

        void DeactivateEveryPopupUI()
        {
            if (this.weaponInfoUI) {
                this.weaponInfoUI.gameObject.SetActive(false);
            }
            if (this.officerInfoUI) {
                this.officerInfoUI.gameObject.SetActive(false);
            }
            if (this.squadronInfoUI) {
                this.squadronInfoUI.gameObject.SetActive(false);
            }
            if (this.criticalInfoUI) {
                this.criticalInfoUI.gameObject.SetActive(false);
            }
            if (this.auxSystemInfoUI) {
                this.auxSystemInfoUI.gameObject.SetActive(false);
            }
            if (this.bossSuperPowerInfoUI) {
                this.bossSuperPowerInfoUI.gameObject.SetActive(false);
            }
            if (this.defaultInfoUI) {
                this.defaultInfoUI.gameObject.SetActive(false);
            }
            if (this.additionnalInfoUI) {
                this.additionnalInfoUI.gameObject.SetActive(false);
            }
            if (this.absorbShieldInfoUI != null)
            {
                this.absorbShieldInfoUI.SetActive(false);
            }
        }

        /// <summary>
        /// Each typed overload attaches the object to its view, then activates that view.
        /// </summary>
        void Fill(IBattleshipWeapon _unit) {
            this.weaponInfoUI.AttachTo(_unit);
            this.weaponInfoUI.gameObject.SetActive(true);
        }

        void Fill(IOfficer _unit) {
            this.officerInfoUI.AttachTo(_unit, Team);
            this.officerInfoUI.gameObject.SetActive(true);
        }


        void Fill(ISquadron _unit) {
            this.squadronInfoUI.AttachTo(_unit);
            this.squadronInfoUI.gameObject.SetActive(true);

            // The asteroid panel is added only for squadrons placed on the battlefield grid while
            // a battlefield exists. The cast yields null for any field that is not an asteroid
            // field, so nothing is shown in that case.
            if(_unit is Fight.HexCellObject && Fight.Battlefield.HasInstance)
            {
                Fight.HcoAsteroidField asteroidField = Fight.Battlefield.Instance.TryGetAsteroidFieldForSquadron(_unit as Fight.HexCellObject) as Fight.HcoAsteroidField;
                if (asteroidField != null)
                {
                    // The flag is set here so Hide knows it must remove this view's listener.
                    this.additionnalUIDisplayed = true;
                    this.additionnalInfoUI.AttachTo(asteroidField);
                    this.additionnalInfoUI.gameObject.SetActive(true);
                }
            }
        }

        void Fill(CriticalEffect _effect) {
            this.criticalInfoUI.AttachTo(_effect);
            this.criticalInfoUI.gameObject.SetActive(true);
        }

        public void Fill(IAuxiliarySystem _aux) {
            this.auxSystemInfoUI.AttachTo(_aux);
            this.auxSystemInfoUI.gameObject.SetActive(true);
        }

        public void Fill(BossSuperPower _superPower) {
            this.bossSuperPowerInfoUI.AttachTo(_superPower);
            this.bossSuperPowerInfoUI.gameObject.SetActive(true);
        }

        public void Fill(IWithInfo _infoOnHover) {
            this.defaultInfoUI.AttachTo(_infoOnHover);
            this.defaultInfoUI.gameObject.SetActive(true);
        }

        void RefreshColors() {
            Color bgColor;
            Color fgColor;
            if (linkedObject is CriticalEffect) {
                var conf = GameConfig.Configuration.ColorsConfiguration;
                // Critical effects use the configured critical colors, with the background forced
                // fully opaque. Every other object uses its team's colors.
                bgColor = conf.CriticalDarkColor.EWithAlpha(1.0f);
                fgColor = conf.CriticalColorDefault;
            }
            else {
                bgColor = Team.GetTeamBgColor();
                fgColor = Team.GetTeamColor();
            }

            if (this.background != null) {
                this.background.color = bgColor;
            }
            if (this.border != null) {
                this.border.color = fgColor;
            }
        }

        /// <summary>
        /// The base hide runs first, then each attached view is released exactly once, and its flag
        /// is cleared so a second Hide does nothing more.
        /// </summary>
        public override void Hide(float _duration = -1f) {
            base.Hide(_duration);

            if(squadronUIDisplayed){
                this.squadronUIDisplayed = false;
                squadronInfoUI.UnregisterSquadron();
            }
            if(defaultUIDisplayed)
            {
                this.defaultUIDisplayed = false;
                defaultInfoUI.RemoveListener();
            }
            if(additionnalUIDisplayed)
            {
                this.additionnalUIDisplayed = false;
                additionnalInfoUI.RemoveListener();
            }
        }

        /// <summary>
        /// Pass-throughs to the officer and squadron views. They act on those views even when
        /// another view is the one displayed.
        /// </summary>
        public void SetSkillsVisibility(bool _visible){
            officerInfoUI.SetSkillsVisibility(_visible);
        }

        public void SetAbilitiesVisibility(bool _visible){
            squadronInfoUI.SetAbilitiesVisibility(_visible);
        }
    }
}

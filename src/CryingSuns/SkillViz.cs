/*
 * Displays one officer skill as an icon over a background, with a tooltip. Init resets to the
 * precomputed look, and SetSkill assigns the sprite, the skill and the tooltip key. The active
 * state is then applied either instantly or with short color tweens. All colors come from the game
 * configuration.
 */
using UnityEngine;
using CryingSuns;
using UnityEngine.UI;
using CryingSuns.Tools;
using CryingSuns.UI;
using CryingSuns.Expedition;

using DG.Tweening;

namespace CryingSuns {
    public class SkillViz : MonoBehaviour {

#pragma warning disable 0649
        [SerializeField]
        public Image background;
        [SerializeField]
        public Image icon;
        [SerializeField]
        private Tooltip tooltip;
#pragma warning restore 0649
        private Tweener iconTweener;
        private Tweener backgroundTweener;

        private OfficerSkill officerSkill;
        public OfficerSkill OfficerSkill { get { return this.officerSkill; } }

        private void OnDestroy() {
            // Stops the tweens so they no longer drive these images after destruction, and hides
            // the tooltip.
            this.KillTweens();
            this.HideToolTip();
        }

        public void HideToolTip() {
            this.tooltip.HideToolTip();
        }

        public void SetInstantActiveState(bool _skillIsActive, Color? _bgColor = null) {
            // A passed color overrides the computed background; the icon color depends only on the
            // active flag.
            this.background.color = _bgColor.HasValue ? _bgColor.Value : GameConfig.Configuration.ColorsConfiguration.ComputedSkillBackground;
            this.icon.color = _skillIsActive ? GameConfig.Configuration.ColorsConfiguration.ActiveSkill : GameConfig.Configuration.ColorsConfiguration.UnactiveSkill;
        }

        public void SetAnimatedActiveState(bool _skillIsActive) {
            // Both color fades last 0.25 s. The tweeners are kept so KillTweens can stop them.
            this.backgroundTweener = this.background.DOColor(GameConfig.Configuration.ColorsConfiguration.ComputedSkillBackground, 0.25f);
            if (_skillIsActive) {
                this.iconTweener = this.icon.DOColor(GameConfig.Configuration.ColorsConfiguration.ActiveSkill, 0.25f);
            } else {
                this.iconTweener = this.icon.DOColor(GameConfig.Configuration.ColorsConfiguration.UnactiveSkill, 0.25f);
            }
        }

        private void KillTweens() {
            if(this.iconTweener != null) {
                this.iconTweener.Kill();
            }
            if(this.backgroundTweener != null) {
                this.backgroundTweener.Kill();
            }
        }

        public void Init() {
            this.background.color = GameConfig.Configuration.ColorsConfiguration.PrecomputedSkillBackground;
            this.icon.color = GameConfig.Configuration.ColorsConfiguration.UnactiveSkill;
            // Killing the tweens keeps any fade still in progress from overwriting the reset
            // colors.
            this.KillTweens();
        }

        public void SetSkill(Sprite _sprite, OfficerSkill _officerSkill) {
            // A null sprite keeps the current icon, while the skill and tooltip still update.
            if(_sprite != null) {
                this.icon.sprite = _sprite;
            }
            this.officerSkill = _officerSkill;
            this.tooltip.SetTranslationKeys(SkillsAndJobs.GetI18nNameKey(_officerSkill));
        }
    }
}

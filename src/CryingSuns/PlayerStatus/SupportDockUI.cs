/*
 * Shows a ship dock's officer state next to its DockUI: an ability icon, a critical-repair icon,
 * and a horizontal slide of the DockUI between two anchors, animated with DOTween. AttachTo stores
 * the battleship UI and room. _Init wires DockUI hover to the battleship UI and wires dock state
 * changes to UpdateOfficerAbility plus a refresh; _Reset removes those handlers and kills the
 * running tween. Each _Refresh replaces the running sequence with one of three layouts, chosen
 * from the dock's officer and the room's critical effect in the current battle.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.PlayerStatus
{
    public class SupportDockUI : AbstractAttachable<Dock>
    {
        [SerializeField] private Image repairIcon;
        [SerializeField] private Image abilityIcon;
        [SerializeField] private Image placeholder;
        [SerializeField] private Transform normalAnchor;
        [SerializeField] private Transform criticalAnchor;
        [SerializeField] private DockUI dockUI;

        /// <summary>
        /// Only one sequence runs at a time; CleanTweenSequence kills it before a new one is built.
        /// </summary>
        private Sequence tweenSequence;

        private BattleshipStateUI battleshipStateUI;
        private BattleshipRoom room;

        public DockUI DockUI => dockUI;
        public Dock Dock => attachedObject;
        public DeployableOfficer Officer => attachedObject.CurrentDeployable as DeployableOfficer;
        /// <summary>
        /// Fight-state battleship of this UI's team; null outside a battle or when no battleship UI
        /// was given.
        /// </summary>
        private BattleshipStateForFight BFF => Battlefield.HasInstance && battleshipStateUI != null ? Battlefield.Instance.GetBattleship(battleshipStateUI.BattleshipState.Team) : null;

        /// <summary>
        /// Stores the battleship UI and room before the base AttachTo, which takes only the dock.
        /// Without a battleship UI, the hover wiring and the critical-effect check are skipped.
        /// </summary>
        public void AttachTo(Dock _dock, BattleshipStateUI _battleshipStateUI, BattleshipRoom _room)
        {
            battleshipStateUI = _battleshipStateUI;
            room = _room;

            AttachTo(_dock);
        }

        protected override void _Init()
        {
            if (battleshipStateUI != null)
            {
                DockUI.Init(battleshipStateUI.OfficerCandidatesPanelUI, Dock);
                DockUI.OnHoveredChanged += battleshipStateUI.OnDockHoveredChangedCb;
            }
            if (Dock != null)
            {
                Dock.OnStateChanged += OnDockStateChangedCb;
                UpdateOfficerAbility();
            }

            placeholder.gameObject.SetActive(false);
            repairIcon.color = GameConfig.Configuration.ColorsConfiguration.WarningBackgroundColor;
        }

        private void OnDockStateChangedCb(ModelState<DockState> _dock, DockState _previousState, DockState _newState)
        {
            UpdateOfficerAbility();
            Refresh(false);
        }

        /// <summary>
        /// With an officer, the repair icon gets the officer's critical-repair sprite in neutral
        /// color. Without one, it gets the no-officer sprite in the warning color, and the ability
        /// sprite is left unchanged.
        /// </summary>
        private void UpdateOfficerAbility()
        {
            if (Dock != null)
            {
                if (Officer != null)
                {
                    abilityIcon.sprite = Officer.OfficerAbilityType.GetIcon();
                    repairIcon.sprite = Officer.OfficerAbilityType.GetCriticalRepairIcon();

                    repairIcon.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
                }
                else
                {
                    repairIcon.sprite = OfficerAbilityType.none.GetCriticalRepairIcon();
                    repairIcon.color = GameConfig.Configuration.ColorsConfiguration.WarningBackgroundColor;
                }
            }
        }

        /// <summary>
        /// Fades the ability icon out while sliding to the critical anchor. The repair icon fades
        /// in at 0.25 s, after the slide, keeping the hue set by UpdateOfficerAbility.
        /// </summary>
        private Sequence BuildCriticalSequence()
        {
            Sequence seq = DOTween.Sequence();

            seq.InsertCallback(0, () => repairIcon.gameObject.SetActive(true));
            seq.Insert(0, abilityIcon.DOColor(Color.white.EWithAlpha(0f), .15f).OnComplete(() => abilityIcon.gameObject.SetActive(false)));
            seq.Insert(0, DockUI.transform.DOLocalMoveX(criticalAnchor.localPosition.x, .25f));
            seq.Insert(.25f, repairIcon.DOColor(repairIcon.color.EWithAlpha(1f), .15f));

            return seq;
        }

        /// <summary>
        /// Slides back to the normal anchor while the ability icon fades in and the repair icon
        /// fades out, all within 0.25 s.
        /// </summary>
        private Sequence BuildDeployedSequence()
        {
            Sequence seq = DOTween.Sequence();

            seq.InsertCallback(0, () => abilityIcon.gameObject.SetActive(true));
            seq.Insert(0, repairIcon.DOColor(repairIcon.color.EWithAlpha(0f), .15f).OnComplete(() => repairIcon.gameObject.SetActive(false)));
            seq.Insert(0, DockUI.transform.DOLocalMoveX(normalAnchor.localPosition.x, .25f));
            seq.Insert(0, abilityIcon.DOColor(Color.white.EWithAlpha(1f), .15f));

            return seq;
        }

        /// <summary>
        /// Stops halfway between the anchors, e.g. normal x 0 and critical x 40 give 20, and hides
        /// both icons.
        /// </summary>
        private Sequence BuildNormalSequence()
        {
            Sequence seq = DOTween.Sequence();

            seq.Insert(0, DockUI.transform.DOLocalMoveX((normalAnchor.localPosition.x + criticalAnchor.localPosition.x) / 2f, .25f));
            seq.Insert(0, repairIcon.DOColor(repairIcon.color.EWithAlpha(0f), .15f).OnComplete(() => repairIcon.gameObject.SetActive(false)));
            seq.Insert(0, abilityIcon.DOColor(Color.white.EWithAlpha(0f), .15f).OnComplete(() => abilityIcon.gameObject.SetActive(false)));

            return seq;
        }

        protected override void _Refresh()
        {
            CleanTweenSequence();
            tweenSequence = DOTween.Sequence();

            // Independent update: runs on unscaled time, so it plays even when the time scale is
            // zero.
            tweenSequence.SetUpdate(true);

            var hasDeployable = Dock != null && Dock.CurrentDeployable != null;
            var hasDockCriticalEffect = BFF?.HasCriticalEffect(_room: room) ?? false;
            var hasSpeedUpCriticalRepairOfficer = Dock != null && Officer != null && Officer.OfficerAbilityType == OfficerAbilityType.speedUpCriticalRepair;
            // Critical mode takes precedence over the deployed layout: a critical effect on this
            // room or a speed-up-critical-repair officer is enough, even if the officer also
            // boosts the room.
            var isInCriticalMode = hasDockCriticalEffect || hasSpeedUpCriticalRepairOfficer;
            var isBoosterRoomEffective = Dock != null && Officer != null && Officer.OfficerAbilityType.IsBoostingRoom(room);

            if (isInCriticalMode)
            {
                tweenSequence.Insert(0, BuildCriticalSequence());
            }
            else if (hasDeployable && isBoosterRoomEffective)
            {
                tweenSequence.Insert(0, BuildDeployedSequence());
            }
            else
            {
                tweenSequence.Insert(0, BuildNormalSequence());
            }
        }

        /// <summary>
        /// Removes the same handlers _Init added, under the same guards, and stops any running
        /// animation.
        /// </summary>
        protected override void _Reset()
        {
            if (battleshipStateUI != null)
            {
                DockUI.OnHoveredChanged -= battleshipStateUI.OnDockHoveredChangedCb;
            }
            if (Dock != null)
            {
                Dock.OnStateChanged -= OnDockStateChangedCb;
            }
            CleanTweenSequence();
        }

        public void OnEnterAbilityIcon()
        {
            DockUI.OnHovered(true);
        }

        public void OnExitAbilityIcon()
        {
            DockUI.OnHovered(false);
        }

        #region Helpers
        private void CleanTweenSequence()
        {
            if (tweenSequence != null && tweenSequence.IsActive())
            {
                tweenSequence.Kill();
            }
            tweenSequence = null;
        }
        #endregion
    }
}

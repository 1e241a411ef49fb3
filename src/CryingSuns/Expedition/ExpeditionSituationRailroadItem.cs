/*
 * Shows one expedition situation as an item that grows into place showing its type icon. Once
 * filled with results, it switches on hover between a short collapsed row and a taller expanded
 * card. _Refresh sets the icon by type and starts the grow-in tween. FullyFill then builds skill
 * icons, the reward, the result banner and damage counters from the situation's step results and
 * totals, and it enables hover. The grow-in, expand and collapse animations share a single
 * currentTween, and each expand or collapse kills the running one before starting.
 */
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
    public class ExpeditionSituationRailroadItem
        : AbstractAttachable<ExpeditionSituation>
        , IPointerEnterHandler
        , IPointerExitHandler
    {
        [SerializeField]
        private Image mainIconImage;
        [SerializeField]
        private Image collapsedRewardIconImage;
        [SerializeField]
        private Image expandedRewardIconImage;
        /// <summary>
        /// Collapsed and expanded groups are crossfaded against each other. One is at alpha 1 while
        /// the other is at 0 once a toggle finishes.
        /// </summary>
        [SerializeField]
        private CanvasGroup collapsedGroup;
        [SerializeField]
        private CanvasGroup expandedGroup;
        [SerializeField]
        private GameObject expandedRewardZone;
        [SerializeField]
        private GameObject collapsedRewardZone;
        [SerializeField]
        private GameObject resultSuccessIcon;
        [SerializeField]
        private GameObject resultFailureIcon;
        /// <summary>
        /// Shown for neutral results, with the danger or treasure icon under it chosen by situation
        /// type.
        /// </summary>
        [SerializeField]
        private GameObject resultNeutralHolder;
        [SerializeField]
        private GameObject resultNeutralDangerIcon;
        /// <summary>
        /// Skill icons are added to both holders, one icon per step that tested a skill.
        /// </summary>
        [SerializeField]
        private RectTransform collapsedSkillIconHolder;
        [SerializeField]
        private RectTransform expandedSkillIconHolder;
        [SerializeField]
        private Colorifier expandedBGColorifier;
        [SerializeField]
        private GameObject expandedDeathZone;
        [SerializeField]
        private GameObject expandedInjuriesZone;
        [SerializeField]
        private GameObject expandedOfficerDamagesZone;
        [SerializeField]
        private TMP_Text expandedDeathText;
        [SerializeField]
        private TMP_Text expandedInjuriesText;
        [SerializeField]
        private TMP_Text expandedOfficerDamagesText;
        [SerializeField]
        private TMP_Text expandedRewardText;
        [SerializeField]
        private TMP_Text expandedSituationText;
        [Header("Configuration")]
        [SerializeField]
        private Sprite situationSprite;
        [SerializeField]
        private Sprite artefactSituationSprite;
        [SerializeField]
        private Sprite dangerSituationSprite;
        [SerializeField]
        private Sprite predicamentSituationSprite;
        [SerializeField]
        private GameObject resultNeutralTreadureIcon;

        public ExpeditionSituation ExpeditionSituation { get { return attachedObject; } }

        /// <summary>
        /// Shared by the grow-in, expand and collapse animations, and killed before each expand or
        /// collapse.
        /// </summary>
        private Sequence currentTween;
        private bool isHovered;
        /// <summary>
        /// False until FullyFill runs, so hovering does nothing while results are pending.
        /// </summary>
        private bool isHoverable;
        /// <summary>
        /// Starts true, so the first state refresh after FullyFill collapses the item unless the
        /// pointer is over it.
        /// </summary>
        private bool isExpanded = true;


        protected override void _Init()
        {
        }

        /// <summary>
        /// Kills any tween first so a running fade cannot overwrite the alphas set here. It then
        /// hides both groups, every result icon and every reward and damage zone.
        /// </summary>
        protected override void _Reset()
        {
            ClearTween();
            this.collapsedGroup.alpha = 0;
            this.expandedGroup.alpha = 0;
            expandedSkillIconHolder.DestroyChildren();
            this.resultSuccessIcon.SetActive(false);
            this.resultFailureIcon.SetActive(false);
            this.resultNeutralHolder.SetActive(false);
            this.resultNeutralDangerIcon.SetActive(false);
            this.resultNeutralTreadureIcon.SetActive(false);
            expandedRewardText.text = "";
            this.expandedRewardZone.SetActive(false);
            collapsedRewardZone.SetActive(false);
            this.expandedDeathZone.SetActive(false);
            expandedInjuriesZone.SetActive(false);
            expandedOfficerDamagesZone.SetActive(false);
        }

        protected override void _Refresh()
        {
            if (ExpeditionSituation != null) {
                ColorsConfiguration colorConfig = GameConfig.Configuration.ColorsConfiguration;
                TimingsConfiguration timingsConfig = GameConfig.Configuration.TimingsConfiguration;
                // Hover stays off until FullyFill has shown the results.
                isHoverable = false;
                switch (ExpeditionSituation.type) {
                    case ExpeditionSituationType.Danger:
                        mainIconImage.sprite = dangerSituationSprite;
                        mainIconImage.color = colorConfig.DefaultWarning;
                        break;
                    case ExpeditionSituationType.Predicament:
                        mainIconImage.sprite = predicamentSituationSprite;
                        mainIconImage.color = colorConfig.DefaultDanger;
                        break;
                    case ExpeditionSituationType.Artefact:
                        mainIconImage.color = colorConfig.PrimaryColor;
                        mainIconImage.sprite = artefactSituationSprite;
                        break;
                    case ExpeditionSituationType.Treasure:
                        mainIconImage.color = colorConfig.DefaultNeutral;
                        mainIconImage.sprite = situationSprite;
                        break;
                    // Types without a case, such as Final, keep the previous icon and raise an
                    // assertion.
                    default:
                        Assert.IsTrue(false, "Unkown or unimplemented situation type: " + ExpeditionSituation.type);
                        break;
                }
                // Grow-in: records the current height, sets it to 0 and animates back over 0.5
                // seconds. For example, a height of 32 goes to 0 and back to 32. The parent layout
                // is rebuilt every frame so the items below move with it.
                currentTween = DOTween.Sequence();
                RectTransform myRect = this.transform as RectTransform;
                float oldHeight = myRect.sizeDelta.y;
                myRect.sizeDelta = myRect.sizeDelta.EWithY(0);
                currentTween.Append(
                    myRect.DOSizeDelta(myRect.sizeDelta.EWithY(oldHeight), 0.5f)
                    );
                currentTween.OnUpdate(()=> {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(myRect.parent as RectTransform);
                    } );
                
            }
        }

        /// <summary>
        /// Call after the situation's steps are recorded and its damage totals updated, because it
        /// reads situationResults, the result type and the totals.
        /// </summary>
        public void FullyFill()
        {
            ColorsConfiguration colorConfig = GameConfig.Configuration.ColorsConfiguration;
            foreach (ExpeditionSituationStepResult stepResult in ExpeditionSituation.situationResults) {
                // Steps without a tested skill add no icon.
                if (stepResult.TestedSkill.HasValue) {
                    // The prefab key is built from the skill name, so Piloting looks up
                    // "SkillPilotingIcon".
                    PrefabDefinition officerSkillPrefab = GameConfig.GetDefinition<PrefabDefinition>(
                        DatabaseType.Prefabs,
                        "Skill" + stepResult.TestedSkill + "Icon");

                    IconPrefab collapsedSkillIcon =
                        officerSkillPrefab.InstantiateIn<IconPrefab>(collapsedSkillIconHolder);
                    collapsedSkillIcon.GetComponentInChildren<Tooltip>().SetTranslationKeys(
                        "cs.officer.skill." + stepResult.TestedSkill);

                    IconPrefab expandedSkillIcon =
                        officerSkillPrefab.InstantiateIn<IconPrefab>(expandedSkillIconHolder);
                    expandedSkillIcon.GetComponentInChildren<Tooltip>().SetTranslationKeys(
                        "cs.officer.skill." + stepResult.TestedSkill);

                    // A skill the officer failed is drawn in the deactivated color in both views.
                    if (!stepResult.WasOvercome) {
                        collapsedSkillIcon.SetColor(colorConfig.DefaultDeactivated);
                        expandedSkillIcon.SetColor(colorConfig.DefaultDeactivated);
                    }
                }
            }
            // Rebuilds both holders right away so the new icons are laid out before any size
            // animation starts.
            LayoutRebuilder.ForceRebuildLayoutImmediate(collapsedSkillIconHolder);
            LayoutRebuilder.ForceRebuildLayoutImmediate(expandedSkillIconHolder);

            // The reward zones appear only when the last step drew an outcome, and both views use
            // the main outcome's icon.
            expandedRewardZone.SetActive(ExpeditionSituation.HasOutcome);
            collapsedRewardZone.SetActive(ExpeditionSituation.HasOutcome);
            if (ExpeditionSituation.HasOutcome) {
                expandedRewardIconImage.sprite = ExpeditionSituation.MainOutcome.GetIcon();
                collapsedRewardIconImage.sprite = ExpeditionSituation.MainOutcome.GetIcon();
                expandedRewardText.text = ExpeditionSituation.MainOutcome.ItemName(OutcomeFeedbackType.None);
            }

            // The banner color, icon and text follow the situation's final result type.
            if (ExpeditionSituation.situationResultType == SituationResultType.Failure) {
                expandedBGColorifier.Color = colorConfig.DefaultDanger;
                expandedSituationText.color = colorConfig.DefaultDanger;
                resultFailureIcon.SetActive(true);
                expandedSituationText.text = i18n.t("expedition.situation.damage-received");
            } else if (ExpeditionSituation.situationResultType == SituationResultType.Success) {
                expandedBGColorifier.Color = colorConfig.DefaultPositive;
                expandedSituationText.color = colorConfig.DefaultPositive;
                resultSuccessIcon.SetActive(true);
                switch (ExpeditionSituation.type) {
                    case ExpeditionSituationType.Treasure:
                        expandedSituationText.text = i18n.t("expedition.situation.resources-found");
                        break;
                    case ExpeditionSituationType.Artefact:
                    default:
                        expandedSituationText.text = i18n.t("expedition.situation.artefact-discovered");
                        break;
                }
            } else {
                // Neutral results tell an avoided danger apart from an empty search by situation
                // type.
                expandedBGColorifier.Color = colorConfig.DefaultNeutral;
                expandedSituationText.color = colorConfig.DefaultNeutral;
                resultNeutralHolder.SetActive(true);
                switch (ExpeditionSituation.type) {
                    case ExpeditionSituationType.Predicament:
                    case ExpeditionSituationType.Danger:
                        resultNeutralDangerIcon.SetActive(true);
                        expandedSituationText.text = i18n.t("expedition.situation.danger-avoided");
                        break;
                    case ExpeditionSituationType.Treasure:
                    case ExpeditionSituationType.Artefact:
                        resultNeutralTreadureIcon.SetActive(true);
                        expandedSituationText.text = i18n.t("expedition.situation.found-nothing");
                        break;
                }
            }

            // Each damage counter is shown only when greater than zero, since _Reset hid all three
            // zones.
            if (ExpeditionSituation.TotalCommandoDamages > 0) {
                expandedInjuriesZone.SetActive(true);
                expandedInjuriesText.text = ExpeditionSituation.TotalCommandoDamages.ToString();
            }
            if (ExpeditionSituation.TotalDeathCount > 0) {
                expandedDeathZone.SetActive(true);
                expandedDeathText.text = ExpeditionSituation.TotalDeathCount.ToString();
            }
            if (ExpeditionSituation.TotalOfficerDamages > 0) {
                expandedOfficerDamagesZone.SetActive(true);
                expandedOfficerDamagesText.text = ExpeditionSituation.TotalOfficerDamages.ToString();
            }

            // Enables hover and applies the current state, which collapses the item at once unless
            // it is hovered.
            isHoverable = true;
            RefreshExpandedOrCollapsedState();
        }

        /// <summary>
        /// Grows to a height of 58 while fading the expanded group in and the collapsed group out,
        /// all starting together.
        /// </summary>
        public void Expand()
        {
            isExpanded = true;
            TimingsConfiguration timings = GameConfig.Configuration.TimingsConfiguration;
            ClearTween();
            this.currentTween = DOTween.Sequence();
            RectTransform myRect = transform as RectTransform;
            // The parent layout is rebuilt on each tween update so neighbouring items follow the
            // size change.
            currentTween.Insert(0, myRect.DOSizeDelta(new Vector2(280, 58), timings.FadeInDefault).OnUpdate(()=> {
                LayoutRebuilder.ForceRebuildLayoutImmediate(myRect.parent as RectTransform);
            }));
            currentTween.Insert(0, this.collapsedGroup.DOFade(0, timings.FadeInDefault));
            currentTween.Insert(0, this.expandedGroup.DOFade(1, timings.FadeInDefault));
        }

        /// <summary>
        /// Shrinks to a height of 32 and fades the collapsed group back in, mirroring Expand.
        /// </summary>
        public void Collapse()
        {
            isExpanded = false;
            TimingsConfiguration timings = GameConfig.Configuration.TimingsConfiguration;
            ClearTween();
            this.currentTween = DOTween.Sequence();
            RectTransform myRect = transform as RectTransform;
            currentTween.Insert(0, myRect.DOSizeDelta(new Vector2(280, 32), timings.FadeInDefault).OnUpdate(() => {
                LayoutRebuilder.ForceRebuildLayoutImmediate(myRect.parent as RectTransform);
            }));
            currentTween.Insert(0, this.collapsedGroup.DOFade(1, timings.FadeInDefault));
            currentTween.Insert(0, this.expandedGroup.DOFade(0, timings.FadeInDefault));
        }

        /// <summary>
        /// Kills the tween only while DOTween still reports it active, then drops the reference in
        /// every case.
        /// </summary>
        private void ClearTween()
        {
            if (currentTween != null && currentTween.IsActive()) {
                this.currentTween.Kill();
            }
            this.currentTween = null;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.isHovered = false;
            RefreshExpandedOrCollapsedState();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.isHovered = true;
            RefreshExpandedOrCollapsedState();
        }

        /// <summary>
        /// Acts only when the wanted state differs from the current one, so repeated pointer events
        /// do not restart the tween.
        /// </summary>
        private void RefreshExpandedOrCollapsedState()
        {
            if (isHoverable) {
                if (isHovered) {
                    if (!isExpanded) {
                        Expand();
                    }
                } else {
                    if (isExpanded) {
                        Collapse();
                    }
                }
            }
        }
    }
}

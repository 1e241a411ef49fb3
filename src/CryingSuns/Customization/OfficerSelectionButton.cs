/*
 * Wraps a Unity Button as an officer pick with three states: selectable, selected and
 * unselectable. Init fills the info panel and mini skill view from an officer definition, stores
 * the visual's starting scale and makes the button selectable. OnClick then toggles between Select
 * and Deselect, which update the state, the selected panel, a sound and the selection listeners.
 * On canvases wider than 4:3, those two also grow or shrink the info container and visual, either
 * instantly or through one shared tween sequence. SetUnselectable dims the button and makes it
 * ignore hovering, while Show fades it in and Hide drops it at once.
 */
using CryingSuns.Expedition;
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UI;
using CryingSuns.UITools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.Customization
{
    public class OfficerSelectionButton : Button
    {
        /// <summary>
        /// Height of the info container when collapsed; Select expands it to 122.
        /// </summary>
        private const float OFFICERINFOCONTAINER_CLOSED_SIZEDELTAY = -8;
        private const float VIZHOLDER_HEIGHT_VARIATION = 130;
        /// <summary>
        /// Length of every select and deselect tween, in seconds.
        /// </summary>
        private const float SELECT_UNSELECT_DURATION = 0.15f;

        #region Variables
        [SerializeField]
        private CanvasGroup container;
        [SerializeField]
        private UIGroupManager selectedPanel;
        [SerializeField]
        private UIGroupManager hoverPanel;
        [SerializeField]
        private UnitInfoPopupUI unitInfoPanel;

        [SerializeField]
        private Image disabled;

        [SerializeField]
        private RectTransform officerInfoContainer;
        [SerializeField]
        private RectTransform viz;
        [SerializeField]
        private MiniSkillViz miniSkillViz;

        /// <summary>
        /// Scale of the visual's first child as it was in Init; Deselect returns to it, while
        /// Select always grows it to one.
        /// </summary>
        private Vector3 initialScale;

        /// <summary>
        /// clickedSequence holds the running select or deselect tween and apparitionSequence holds
        /// the fade-in from Show; each is killed before it is replaced and on destroy.
        /// </summary>
        private Sequence clickedSequence;
        private Sequence apparitionSequence;
        #endregion

        #region Events
        public event UnityEngine.Events.UnityAction<OfficerDefinition> OnOfficerSelected;
        public event UnityEngine.Events.UnityAction<OfficerDefinition> OnOfficerDeselected;
        #endregion

        #region Properties
        public OfficerDefinition OfficerDefinition
        {
            get; set;
        }

        /// <summary>
        /// The public setter changes only the state, with none of the visual updates that
        /// SetSelectable, SetUnselectable, Select and Deselect perform.
        /// </summary>
        public OfficerSelectionState ButtonState
        {
            get; set;
        }
        #endregion

        #region Public methods
        public void Init(OfficerDefinition _OfficerDefinition)
        {
            this.OfficerDefinition = _OfficerDefinition;
            this.miniSkillViz.AttachTo(_OfficerDefinition, false);

            // The mini skill view starts transparent; Select fades it in only when the officer
            // visual is animated.
            this.miniSkillViz.GetComponent<CanvasGroup>().alpha = 0;

            this.unitInfoPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
            this.unitInfoPanel.SetTeamOverride(PlayerStatus.Team.player);
            this.unitInfoPanel.SetSkillsVisibility(true);
            this.unitInfoPanel.Fill(_OfficerDefinition);
            this.unitInfoPanel.InstantShow(base.transform as RectTransform);

            // Must run before any Deselect, which restores this scale.
            this.initialScale = this.viz.GetChild(0).localScale;

            this.SetSelectable();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // An unselectable button skips the base highlight transition, the hover panel and the
            // hover sound.
            if(this.ButtonState != OfficerSelectionState.unselectable)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.OfficerHovered);

                base.OnPointerEnter(eventData);
                this.hoverPanel.Show(0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if(this.ButtonState != OfficerSelectionState.unselectable)
            {
                base.OnPointerExit(eventData);
                this.hoverPanel.Hide(0, GameConfig.Configuration.TimingsConfiguration.FadeOutDefault);
            }
        }

        public void SetUnselectable()
        {
            // Hides both panels, dims the info panel to a quarter opacity and shows the disabled
            // overlay. The container size, visual scale and mini skill view stay as they were, and
            // no deselect event is raised.
            this.interactable = false;
            this.selectedPanel.Hide(0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            this.hoverPanel.Hide(0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);

            this.unitInfoPanel.GetComponent<CanvasGroup>().alpha = 0.25f;
            this.disabled.gameObject.SetActive(true);

            this.ButtonState = OfficerSelectionState.unselectable;
        }

        public void SetSelectable()
        {
            this.interactable = true;

            this.unitInfoPanel.GetComponent<CanvasGroup>().alpha = 1;
            this.disabled.gameObject.SetActive(false);

            // Resets the state to selectable even from selected, without collapsing the visuals or
            // raising OnOfficerDeselected.
            this.ButtonState = OfficerSelectionState.selectable;
        }

        public void OnClick()
        {
            // An unselectable state matches no case, so a click then does nothing.
            switch (this.ButtonState)
            {
                case OfficerSelectionState.selectable:
                    this.Select();
                    break;

                case OfficerSelectionState.selected:
                    this.Deselect();
                    break;
            }
        }

        /// <summary>
        /// True when there is no parent canvas or when the canvas's width-to-height ratio exceeds
        /// 4:3 by more than Mathf.Epsilon. A 1920 by 1080 canvas gives 1.78 and animates, while
        /// 1024 by 768 gives exactly 1.33 and does not, and neither does a narrower 5:4.
        /// </summary>
        private bool ShouldAnimateOfficerViz
        {
            get
            {
                bool result = true;

                Canvas c = this.GetComponentInParent<Canvas>();
                if (c != null)
                {
                    Rect r = (c.transform as RectTransform).rect;
                    float ratio = r.width / r.height;
                    float defaultRatio = 4.0f / 3.0f;
                    result = (ratio - defaultRatio) > Mathf.Epsilon;
                }

                return result;
            }
        }

        public void Select(bool _instant = false)
        {
            // When this is false, the container, visual and mini skill view are left as they are,
            // while the state, panel, sound and event still change.
            bool shouldAnimateOfficerViz = this.ShouldAnimateOfficerViz;
            this.ButtonState = OfficerSelectionState.selected;
            if (_instant)
            {
                this.selectedPanel.InstantShow();
                if(shouldAnimateOfficerViz)
                {
                    this.officerInfoContainer.sizeDelta = this.officerInfoContainer.sizeDelta.EWithY(122);
                    this.viz.GetChild(0).localScale = Vector3.one;
                    this.miniSkillViz.GetComponent<CanvasGroup>().alpha = 1;
                }
            }
            else
            {
                this.selectedPanel.Show(-1);

                if(shouldAnimateOfficerViz)
                {
                    // Killing the previous tween stops a running deselect from fighting this one.
                    // The three tweens are all inserted at time 0, so they run together for 0.15
                    // seconds.
                    this.CleanClickedSequence();
                    this.clickedSequence = DOTween.Sequence();
                    this.clickedSequence.Insert(0, this.officerInfoContainer.DOSizeDelta(this.officerInfoContainer.sizeDelta.EWithY(122), SELECT_UNSELECT_DURATION));
                    this.clickedSequence.Insert(0, this.viz.GetChild(0).DOScale(Vector3.one, SELECT_UNSELECT_DURATION));
                    this.clickedSequence.Insert(0, this.miniSkillViz.GetComponent<CanvasGroup>().DOFade(1, SELECT_UNSELECT_DURATION));
                }
            }

            // The sound and event fire on both paths, the instant one included, and the event
            // carries the stored definition.
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.OfficerSelected);
            if(this.OnOfficerSelected != null)
            {
                this.OnOfficerSelected(this.OfficerDefinition);
            }
        }

        public void Deselect(bool _instant = false)
        {
            bool shouldAnimateOfficerViz = this.ShouldAnimateOfficerViz;

            // Returns to selectable, not unselectable, so the button stays clickable for
            // reselection.
            this.ButtonState = OfficerSelectionState.selectable;
            if (_instant)
            {
                this.selectedPanel.InstantHide();
                if (shouldAnimateOfficerViz)
                {
                    // Collapses the container to -8 and restores the Init scale, the reverse of
                    // the expanded values Select uses.
                    this.officerInfoContainer.sizeDelta = this.officerInfoContainer.sizeDelta.EWithY(OFFICERINFOCONTAINER_CLOSED_SIZEDELTAY);
                    this.viz.GetChild(0).localScale = initialScale;
                    this.miniSkillViz.GetComponent<CanvasGroup>().alpha = 0;
                }
            }
            else
            {
                this.selectedPanel.Hide(0);

                if (shouldAnimateOfficerViz)
                {
                    this.CleanClickedSequence();
                    this.clickedSequence = DOTween.Sequence();
                    this.clickedSequence.Insert(0, this.officerInfoContainer.DOSizeDelta(this.officerInfoContainer.sizeDelta.EWithY(OFFICERINFOCONTAINER_CLOSED_SIZEDELTAY), SELECT_UNSELECT_DURATION));
                    this.clickedSequence.Insert(0, this.viz.GetChild(0).DOScale(initialScale, SELECT_UNSELECT_DURATION));
                    this.clickedSequence.Insert(0, this.miniSkillViz.GetComponent<CanvasGroup>().DOFade(0, SELECT_UNSELECT_DURATION));
                }
            }

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.OfficerDeselected);
            if (this.OnOfficerDeselected != null)
            {
                this.OnOfficerDeselected(this.OfficerDefinition);
            }
        }

        public void Show()
        {
            this.CleanApparitionSequence();
            this.apparitionSequence = DOTween.Sequence();

            // Alpha is zeroed before activation so the button does not appear at full opacity
            // before the 0.2 second fade.
            this.container.alpha = 0;
            this.gameObject.SetActive(true);
            this.apparitionSequence.Append(this.container.DOFade(1, 0.2f));
        }

        public void Hide()
        {
            // Hide is immediate, with no fade.
            this.container.alpha = 0;
            this.gameObject.SetActive(false);
        }
        #endregion

        #region Helpers
        private void CleanClickedSequence()
        {
            if (this.clickedSequence != null && this.clickedSequence.IsActive())
            {
                this.clickedSequence.Kill();
            }
            this.clickedSequence = null;
        }

        private void CleanApparitionSequence()
        {
            if (this.apparitionSequence != null && this.apparitionSequence.IsActive())
            {
                this.apparitionSequence.Kill();
            }
            this.apparitionSequence = null;
        }

        protected override void OnDestroy()
        {
            // Both sequences are killed before Button's own cleanup, so no tween is left driving
            // this button's parts.
            this.CleanClickedSequence();
            this.CleanApparitionSequence();
            base.OnDestroy();
        }
        #endregion
    }
}

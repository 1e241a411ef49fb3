/*
 * Shows, for one attached officer, the predicted risk and reward of an expedition as gauge
 * segments, warning icons, detail texts and a portrait. AttachTo(state, expedition, inExpedition)
 * stores the expedition and mode before handing the officer to the base AttachTo, because _Refresh
 * does nothing without both an officer and an expedition. _Refresh asks the expedition for min/max
 * ranges and only flags the gauges as dirty, and Update then calls RefreshPercents each frame
 * until RefreshImageLinear sees a parent with positive width. Pointer events write Hovered and
 * Selected on the officer, and the officer's change events, subscribed in _Init and removed in
 * _Reset, drive the hover tween and the selection marker.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using TMPro;
using DG.Tweening;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Spine.Unity;
using CryingSuns.Tools.Internationalization;
using System.Linq;
using CryingSuns.Fight;


namespace CryingSuns.Expedition
{
    public class ExpeditionIndicatorOfficerUI
        : AbstractAttachable<OfficerState>
        , IPointerEnterHandler
        , IPointerExitHandler
        , IPointerClickHandler
    {
        /// <summary>
        /// The base class's attached object, which is null while nothing is attached; most members
        /// check it before use.
        /// </summary>
        private OfficerState Officer => attachedObject;

        [Header("Expedition Gauges")]
        [SerializeField]
        private Image survivalImage;
        [SerializeField]
        private Image rewardImage;
        [Header("Hero")]
        [SerializeField]
        private GameObject heroCanDieWarn;
        [SerializeField]
        private GameObject heroCanBeInjuredWarn;
        [SerializeField]
        private GameObject heroIsSafe;
        [SerializeField]
        private OfficerStateAttachable skills;
        [SerializeField]
        private OfficerStateAttachable otherSkills;
        [SerializeField]
        private TMP_Text heroName;
        [SerializeField]
        private Image heroLifeGauge;
        [SerializeField]
        private TMP_Text heroLifeText;
        [SerializeField]
        private GameObject lifeZone;

        [Header("Visual options")]
        [SerializeField, Range(0f, 1f)]
        private float startingImagePercent = 0f;
        [SerializeField, Range(0f, 1f)]
        private float endingImagePercent = 1f;
        [SerializeField]
        private Colorifier rewardColorifier;
        [SerializeField]
        private Colorifier commandoColorifier;
        [SerializeField]
        private RectTransform officerVizHolder;
        [SerializeField]
        private InjuredTagUi injuredTagUi;
        [SerializeField]
        private TMP_Text rewardTextDetails;
        [SerializeField]
        private TMP_Text commandoTextDetails;
        [SerializeField]
        private bool useCircularGauge;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private Image selectedImage;


        /// <summary>
        /// These are serialized only so they can be seen in the inspector: _Refresh overwrites them
        /// through out parameters and _Reset sets them back to zero, all within 0..1.
        /// </summary>
        [Header("Officer values (computed)")]
        [SerializeField, Range(0f, 1f)]
        private float commandoRateMin = 0f;
        [SerializeField, Range(0f, 1f)]
        private float commandoRateMax = 0f;
        [SerializeField, Range(0f, 1f)]
        private float rewardRateBest = 0f;
        [SerializeField, Range(0f, 1f)]
        private float rewardRateWorst = 0f;
        [SerializeField]
        private bool heroCanDie = false;

        /// <summary>
        /// Kill counts from the expedition, used only in the commando detail text.
        /// </summary>
        private int minCommandoKilled;
        private int maxCommandoKilled;
        /// <summary>
        /// imagesShouldRefresh is raised by _Refresh, and imagesWereRefreshed is set true only by
        /// RefreshImageLinear once the parent has a width; Update retries while the first is true
        /// and the second false.
        /// </summary>
        private bool imagesWereRefreshed = false;
        private bool imagesShouldRefresh = false;
        private ExpeditionModel expedition;

        /// <summary>
        /// Gates both click selection and the visibility of the selected marker.
        /// </summary>
        public bool isSelectable = false;

        private Sequence hoverBackgroundTween;
        /// <summary>
        /// Set by AttachTo; true hides the life zone and lets the portrait animate.
        /// </summary>
        private bool inExpedition = false;

        #region Logic
        /// <summary>
        /// Subscribes to the officer's hover and selection events; _Reset removes the same two
        /// handlers.
        /// </summary>
        protected override void _Init()
        {
            if (Officer != null)
            {
                Officer.OnHoveredChanged += OnOfficerHoveredChangedCb;
                Officer.OnSelectionChanged += OnOfficerSelectedChangedCb;
            }
        }

        protected override void _Refresh()
        {
            if (Officer != null
                && expedition != null)
            {
                if (skills != null)
                {
                    skills.AttachTo(Officer);
                }
                if (otherSkills != null)
                {
                    otherSkills.AttachTo(Officer);
                    // Secondary skills start invisible, and UpdateHoveredState fades this
                    // CanvasGroup to 1 on hover; the object must carry a CanvasGroup.
                    otherSkills.GetComponent<CanvasGroup>().alpha = 0;
                }


                int commandCountToEmbark = expedition.GetCommandoCountToEmbark();
                // Argument order matters: max commando rate comes before min, and best reward
                // before worst.
                expedition.FindRiskAndRewardFor(
                    commandCountToEmbark,
                    Officer,
                    out commandoRateMax,
                    out commandoRateMin,
                    out heroCanDie,
                    out rewardRateBest,
                    out rewardRateWorst,
                    out minCommandoKilled,
                    out maxCommandoKilled
                );

                // Exactly one icon ends up active: safe when the hero cannot die, injury warning
                // when it can die but is not damaged, death warning when it can die and is already
                // damaged.
                heroIsSafe.SetActive(!heroCanDie);
                heroCanBeInjuredWarn.SetActive(!Officer.Damaged && heroCanDie);
                heroCanDieWarn.SetActive(Officer.Damaged && heroCanDie);

                // Gauges are not drawn here; Update picks this up so the layout can first give the
                // parent its width.
                this.imagesShouldRefresh = true;
                this.imagesWereRefreshed = false;
                if (heroName != null)
                {
                    heroName.text = Officer.Name;
                }

                if (inExpedition)
                {
                    if (lifeZone != null)
                    {
                        lifeZone.SetActive(false);
                    }
                }
                else if (lifeZone != null)
                {
                    lifeZone.SetActive(true);
                }


                if (heroLifeText != null)
                {
                    // Shown as current over full life, for example "3/5".
                    heroLifeText.text = Officer.Life + "/" + Officer.GetDefinition().FullLife;
                }
                if (heroLifeGauge != null)
                {
                    heroLifeGauge.fillAmount = Officer.Life / Officer.GetDefinition().FullLife;
                }

                if (officerVizHolder != null)
                {
                    var colorCfg = GameConfig.Configuration.ColorsConfiguration;

                    // The old portrait is destroyed first so repeated refreshes do not stack
                    // instances.
                    officerVizHolder.DestroyChildren();
                    CharacterBehaviour characterBehaviour = Officer.GetDefinition().InstantiateInCanvas(officerVizHolder);
                    (characterBehaviour.transform as RectTransform).localScale = Vector3.one.EWithY(0.6f).EWithX(-0.6f);
                    var skeletonGraphic = characterBehaviour.GetComponentInChildren<SkeletonGraphic>();
                    // Lowers the portrait by a quarter of the skeleton height plus 10; for a
                    // height of 200 this gives y = -60.
                    float y = -skeletonGraphic.GetComponent<RectTransform>().sizeDelta.y * 0.25f - 10;
                    (characterBehaviour.transform as RectTransform).anchoredPosition = (characterBehaviour.transform as RectTransform).anchoredPosition.EWithY(y);
                    skeletonGraphic.color = colorCfg.PrimaryColor.ELighten(0.75f, -1);

                    // Outside an expedition the portrait is frozen by a time scale of zero.
                    if (!inExpedition)
                    {
                        skeletonGraphic.timeScale = 0;
                    }
                    else
                    {
                        skeletonGraphic.timeScale = 1;
                    }
                    injuredTagUi.UpdateHealthStatus(Officer);
                }
            }
        }

        /// <summary>
        /// Unsubscribes, zeroes every computed rate and redraws the gauges right away. With both
        /// ends at 0, RefreshImage widens the range to 0..0.1, so a thin sliver stays visible.
        /// </summary>
        protected override void _Reset()
        {
            if (Officer != null)
            {
                Officer.OnHoveredChanged -= OnOfficerHoveredChangedCb;
                Officer.OnSelectionChanged -= OnOfficerSelectedChangedCb;
            }

            commandoRateMin = 0;
            commandoRateMax = 0;
            rewardRateBest = 0;
            rewardRateWorst = 0;
            heroCanDie = false;

            if (officerVizHolder != null)
            {
                officerVizHolder.DestroyChildren();
            }

            RefreshPercents();
        }

        public void AttachTo(OfficerState _state, ExpeditionModel _expedition, bool _inExpedition = false)
        {
            this.inExpedition = _inExpedition;
            this.expedition = _expedition;
            this.AttachTo(_state);
        }
        #endregion

        /// <summary>
        /// Left-anchors the image and places it by fractions of the parent width. For a width of
        /// 200 with min 0.25 and max 0.75, it gets x = 50 and width = 100. A zero width leaves
        /// imagesWereRefreshed false so Update tries again.
        /// </summary>
        public void RefreshImageLinear(Image _image, float _minPercent, float _maxPercent)
        {
            RectTransform rt = _image.transform as RectTransform;
            float parentWidth = (rt.parent as RectTransform).rect.width;
            imagesWereRefreshed = parentWidth > 0;

            rt.pivot = new Vector2(0, rt.pivot.y);
            rt.anchorMin = new Vector2(0, rt.anchorMin.y);
            rt.anchorMax = new Vector2(0, rt.anchorMax.y);

            float startingPosition = parentWidth * _minPercent;
            rt.anchoredPosition = new Vector2(startingPosition, rt.anchoredPosition.y);

            float width = parentWidth * _maxPercent - startingPosition;
            rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
        }

        public void RefreshImageRadial(Image _image, float _minPercent, float _maxPercent)
        {
            // Rotates the fill start to the min fraction, negated for clockwise fill, and fills
            // the span between the two fractions; 0.25..0.5 clockwise gives -90 degrees and a fill
            // of 0.25.
            float rotation = _minPercent * 360 * (_image.fillClockwise ? -1 : 1);
            _image.transform.rotation = Quaternion.Euler(0, 0, rotation);
            _image.fillAmount = _maxPercent - _minPercent;
        }

        public void RefreshImage(Image _gaugeImage, float _minPercent, float _maxPercent, Colorifier _colorifier)
        {
            var colorsCfg = GameConfig.Configuration.ColorsConfiguration;
            var expeditionCfg = GameConfig.Configuration.ExpeditionConfiguration;
            // just a safety for graphics not to look weird
            if (_minPercent == _maxPercent)
            {
                if (_minPercent > 0)
                {
                    _minPercent -= Mathf.Min(0.1f, _minPercent);
                }
                if (_maxPercent < 1)
                {
                    _maxPercent += Mathf.Min(0.1f, 1 - _maxPercent);
                }
            }
            // Only a range that arrives reversed reaches this, since equal ends were widened
            // above.
            Assert.IsTrue(
                _minPercent <= _maxPercent,
                "min(" + _minPercent + ") must be inferior to max(" + _maxPercent + ")"
            );

            if (_colorifier)
            {
                // The outcome helper takes max first, then min; outcomes not listed leave the
                // colour unchanged.
                switch (expeditionCfg.GetExpeditionStatOutcome(_maxPercent, _minPercent))
                {
                    case ExpeditionStatOutcome.Bad:
                        _colorifier.Color = colorsCfg.DefaultNegative;
                        break;
                    case ExpeditionStatOutcome.Medium:
                        _colorifier.Color = colorsCfg.DefaultWarning;
                        break;
                    case ExpeditionStatOutcome.Great:
                        _colorifier.Color = colorsCfg.DefaultPositive;
                        break;
                }
            }

            // Remaps both fractions into the startingImagePercent..endingImagePercent band; with
            // 0.1 and 0.9, a fraction of 0.25 becomes 0.3.
            float startPercentRange = Mathf.Lerp(startingImagePercent, endingImagePercent, _minPercent);
            float endPercentRange = Mathf.Lerp(startingImagePercent, endingImagePercent, _maxPercent);
            if (_gaugeImage != null)
            {
                if (useCircularGauge)
                {
                    RefreshImageRadial(_gaugeImage, startPercentRange, endPercentRange);
                }
                else
                {
                    RefreshImageLinear(_gaugeImage, startPercentRange, endPercentRange);
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            // Keeps retrying until RefreshImageLinear reports a laid-out parent.
            if (imagesShouldRefresh && !imagesWereRefreshed)
            {
                RefreshPercents();
            }
        }

        private void RefreshPercents()
        {
            // Survival uses commando min/max, and reward passes worst as min and best as max.
            RefreshImage(survivalImage, commandoRateMin, commandoRateMax, commandoColorifier);
            RefreshImage(rewardImage, rewardRateWorst, rewardRateBest, rewardColorifier);
            if (rewardTextDetails || commandoTextDetails)
            {
                // Rates become floored whole percents, so 0.678 shows as 67.
                string rewardMin = Mathf.FloorToInt(rewardRateWorst * 100).ToString();
                string rewardMax = Mathf.FloorToInt(rewardRateBest * 100).ToString();
                if (rewardTextDetails)
                {
                    rewardTextDetails.text = i18n.t("expedition.indicator.reward.detail",
                        "MIN_PERCENT", "<color=#0ff>" + rewardMin + "</color>",
                        "MAX_PERCENT", "<color=#0ff>" + rewardMax + "</color>"
                    );
                }
                if (commandoTextDetails)
                {
                    commandoTextDetails.text = i18n.t("expedition.indicator.commando.detail",
                        "MIN_COUNT", "<color=#0ff>" + minCommandoKilled + "</color>",
                        "MAX_COUNT", "<color=#0ff>" + maxCommandoKilled + "</color>"
                    );
                }
            }
        }

        /// <summary>
        /// Kills the running sequence if it is still active and always drops the reference.
        /// </summary>
        private void CLeanHoverBackgroundTween()
        {
            if (this.hoverBackgroundTween != null && this.hoverBackgroundTween.IsActive())
            {
                this.hoverBackgroundTween.Kill();
            }
            this.hoverBackgroundTween = null;
        }

        public void UpdateHoveredState()
        {
            // The previous sequence is killed first so hover-in and hover-out fades never run at
            // once.
            CLeanHoverBackgroundTween();
            this.hoverBackgroundTween = DOTween.Sequence();

            if (Officer != null && Officer.Hovered)
            {
                if (this.backgroundImage != null)
                {
                    this.hoverBackgroundTween.Append(this.backgroundImage.DOColor(this.backgroundImage.color.EWithAlpha(0.25f), GameConfig.Configuration.TimingsConfiguration.FadeInDefault));
                }
                if (this.otherSkills != null)
                {
                    // Insert at 0 starts the skills fade together with the background fade rather
                    // than after it.
                    this.hoverBackgroundTween.Insert(0, this.otherSkills.GetComponent<CanvasGroup>().DOFade(1, GameConfig.Configuration.TimingsConfiguration.FadeInDefault));
                }
            }
            else
            {

                if (this.backgroundImage != null)
                {
                    this.hoverBackgroundTween.Append(this.backgroundImage.DOColor(this.backgroundImage.color.EWithAlpha(0f), GameConfig.Configuration.TimingsConfiguration.FadeOutDefault));
                }
                if (this.otherSkills != null)
                {
                    this.hoverBackgroundTween.Insert(0, this.otherSkills.GetComponent<CanvasGroup>().DOFade(0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault));
                }
            }
        }

        private void OnOfficerHoveredChangedCb(IHoverable _hoverable)
        {
            UpdateHoveredState();
        }

        public void UpdateSelectedState()
        {
            if (this.selectedImage != null)
            {
                // The marker shows only when the officer is selected and this card allows
                // selection.
                this.selectedImage.gameObject.SetActive(Officer != null && Officer.Selected && this.isSelectable);
            }
        }

        private void OnOfficerSelectedChangedCb(ISelectable _selectable)
        {
            UpdateSelectedState();
        }

        /// <summary>
        /// Only the officer flag is written here; visuals follow through the OnHoveredChanged
        /// subscription.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Officer != null)
            {
                Officer.Hovered = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Officer != null)
            {
                Officer.Hovered = false;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Left clicks on a selectable card only set Selected to true; nothing here clears it.
            if (eventData.button == PointerEventData.InputButton.Left && this.isSelectable)
            {
                Officer.Selected = true;
            }
        }
    }
}

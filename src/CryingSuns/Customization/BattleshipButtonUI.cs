/*
 * Drives one selectable battleship card. The card shows a rendered model, its unlock text, hull
 * bars and chapter badges, and it animates between visual states with DOTween. Init works out
 * whether the ship is unlocked, fills the texts and badges, and starts a first state animation;
 * when that animation completes, the card's UIGroupManager is shown. Pointer enter, exit and click
 * events choose a state from the isClicked and isUnlocked flags. Each state method kills the
 * current animation through CleanStateSequence and builds a new one in stateSequence, which is the
 * only shared animation state. HoverClickState must run before ClickState, because ClickState only
 * adds tweens to the sequence HoverClickState has just created.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CryingSuns.Customization
{
    /// <summary>
    /// Each frame, Update shows or hides the model depending on whether the card lies inside the
    /// scroll viewport of an enclosing Mask.
    /// </summary>
    public class BattleshipButtonUI : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
    {
        /// <summary>
        /// Raised with the ship id on every pointer enter, including for locked ships, and with an
        /// empty string on every pointer exit and on Deselect.
        /// </summary>
        public UnityAction<string> OnBattleshipButtonHovered;
        /// <summary>
        /// Raised only by a pointer click on an unlocked card that is not already clicked; Select
        /// sets the clicked state without raising it.
        /// </summary>
        public UnityAction<string> OnBattleshipButtonClicked;

        /// <summary>
        /// Its local rotation is tweened by every state method, and Start disables its Animator so
        /// nothing else drives it.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("battlehsipModel")]
        private Transform battleshipModel;
        /// <summary>
        /// Only the localRotation of this transform is read, as the target rotation while the
        /// pointer is over the card.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("hoveredbattlehsipModelTransform")]
        private Transform hoveredBattleshipModelTransform;
        /// <summary>
        /// Only the localRotation of this transform is read, as the resting rotation of a selected
        /// card when the pointer is not over it.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("hoveredClickedbattlehsipModelTransform")]
        private Transform hoveredClickedBattleshipModelTransform;
        /// <summary>
        /// Builds the localization keys for the name and unlock text, and the unlock key checked in
        /// Init.
        /// </summary>
        [SerializeField]
        [GenericDatabaseId(DatabaseType.Battleships, true)]
        private string startingBattleshipId;
        public string StartingBattleshipId
        {
            get { return startingBattleshipId; }
        }

        /// <summary>
        /// Read from the global configuration on every access rather than cached.
        /// </summary>
        private CursorsConfiguration CursorsConfig
        {
            get
            {
                return GameConfig.Configuration.CursorsConfiguration;
            }
        }

        [SerializeField]
        private Image background;
        [SerializeField]
        private RawImage battleshipModelImage;
        [SerializeField]
        private RawImage battleshipModelImageContour;
        [SerializeField]
        private TextMeshProUGUI infoToUnlock;
        [SerializeField]
        private TextMeshProUGUI battleshipNameText;
        [SerializeField]
        private CanvasGroup hullBarsContainer;
        /// <summary>
        /// RefreshHullBars shows only the first (HullBar upgrade level + 1) entries and hides the
        /// rest.
        /// </summary>
        [SerializeField]
        private Transform[] hullBars;

        [SerializeField]
        private CanvasGroup badgesContainer;
        [SerializeField]
        private ChapterBadgeUI badgeUIPrefab;

        [Header("Visual Effects")]
        [SerializeField]
        private RectTransform trianglePositionHover;
        [SerializeField]
        private RectTransform trianglePositionClicked;
        [SerializeField]
        private Image triangle;
        [SerializeField]
        private Image rightLine;
        [SerializeField]
        private Image bottomLine;
        [SerializeField]
        private Image leftLine;
        [SerializeField]
        private Image topLine;

        [SerializeField]
        private Image lockImage;

        [SerializeField]
        private Image logo;

        [SerializeField]
        private GameObject newLabel;

        /// <summary>
        /// Captured in Start. LockState moves the unlock text back to this Y, and LockHoverState
        /// raises it 10 units above it.
        /// </summary>
        private Vector2 intitialLockPosition;

        /// <summary>
        /// Gates only the hover sounds in OnPointerEnter; the click and refusal sounds in
        /// OnPointerClick play regardless.
        /// </summary>
        public bool playSound = true;
        /// <summary>
        /// Holds at most one live animation. Every state method replaces it, and Init attaches its
        /// OnComplete callback to whichever sequence the chosen state created.
        /// </summary>
        private Sequence stateSequence;
        /// <summary>
        /// Set by Select and by a successful click, and cleared only by Deselect.
        /// </summary>
        private bool isClicked = false;
        private bool isUnlocked = false;
        private Mask viewportMask;
        private Canvas containingCanvas;

        /// <summary>
        /// One buffer shared by all instances and overwritten by each GetWorldCorners call in
        /// Update, so no array is allocated per frame.
        /// </summary>
        private static Vector3[] worldCorners = new Vector3[4];

        private CryingSuns.PlayerStatus.BattleshipState CurrentBattleshipState
        {
            get
            {
                return GameState.CurrentRunState.PlayerState.Battleship;
            }
        }

        private void Start()
        {
            // Start must run before any lock state animates, because LockState and LockHoverState
            // tween toward this cached position.
            intitialLockPosition = infoToUnlock.rectTransform.anchoredPosition;
            viewportMask = GetComponentInParent<Mask>();
            containingCanvas = GetComponentInParent<Canvas>();

            // disable model animator, we want to control it entirely
            Animator animator = battleshipModel.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = false;
            }
        }

        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the loop only
        /// tests the two left corners. The model stays enabled if either of them projects inside
        /// the viewport rect. For example, a card scrolled past the right edge with its left edge
        /// still inside stays visible. Without a parent Mask, the model is always enabled.
        /// </summary>
        private void Update()
        {
            bool rendererIsVisible = false;
            if (viewportMask != null)
            {
                var viewport = viewportMask.transform as RectTransform;
                // Assumes that a Canvas is found whenever a Mask is, since its worldCamera is used
                // for both the projection and the containment test.
                var canvasCamera = containingCanvas.worldCamera;
                (transform as RectTransform).GetWorldCorners(worldCorners);
                for (int i = 0; i < 2; i++) {
                    var screenPoint2D = canvasCamera.WorldToScreenPoint(worldCorners[i]);
                    rendererIsVisible = RectTransformUtility.RectangleContainsScreenPoint(viewport, screenPoint2D, canvasCamera);

                    // Stops at the first visible corner, so a later corner cannot overwrite a true
                    // result with false.
                    if (rendererIsVisible)
                        break;
                }
            }
            else
            {
                rendererIsVisible = true;
            }

            SetBattleshipModelEnabled(rendererIsVisible);
        }

        private void SetBattleshipModelEnabled(bool _enable)
        {
            battleshipModel.gameObject.SetActive(_enable);
        }

        /// <summary>
        /// Hides the model when the card is disabled; Update turns it back on once the card is
        /// active and visible again.
        /// </summary>
        private void OnDisable()
        {
            SetBattleshipModelEnabled(false);
        }

        public void Init(bool select = false, bool _isPreview = false, bool _isNew = false)
        {
            // Hides the group immediately; it is shown again only when the first state sequence
            // built below completes.
            GetComponent<UIGroupManager>().InstantHide(false);

            // "player-empire" counts as unlocked without consulting the save. Any other id must be
            // unlocked in the save under "battleship-" plus the id.
            isUnlocked = StartingBattleshipId == "player-empire" || GameState.CurrentSaveState.UnlocksModel.IsUnlocked("battleship-" + StartingBattleshipId);

            battleshipNameText.text = i18n.t("cs.battleship.class." + startingBattleshipId);
            if (!isUnlocked)
            {
                // The unlock hint text is only set for locked ships; its visibility is controlled
                // by the fades in the state methods.
                infoToUnlock.text = i18n.t("cs.battleship.unlock." + startingBattleshipId);
            }

            battleshipModel.gameObject.ESetLayer(28);

            // Badges start invisible and ignore raycasts. The unlocked states fade them in and
            // enable them, while the lock states keep them off.
            badgesContainer.alpha = 0.0f;
            badgesContainer.blocksRaycasts = false;
            badgesContainer.interactable = false;

            newLabel.SetActive(_isNew);

            // Rebuilds every badge on each Init, so repeated Init calls do not accumulate badges.
            RefreshChapterBadges();

            if (isUnlocked)
            {
                if (select)
                {
                    Select();
                }
                else
                {
                    NormalState();
                }

                // Select leaves in stateSequence the sequence that HoverClickState created and
                // ClickState filled, and NormalState assigns its own, so the callback attaches to
                // the animation just started.
                stateSequence.OnComplete(() =>
                {
                    GetComponent<UIGroupManager>().Show(-1);
                });
            }
            else
            {
                LockState();

                stateSequence.OnComplete(() =>
                {
                    GetComponent<UIGroupManager>().Show(-1);
                });
            }

            // A preview card has no badges at all and uses a fixed 260 by 130 model image.
            badgesContainer.gameObject.SetActive(!_isPreview);

            if (_isPreview)
            {
                battleshipModelImage.rectTransform.sizeDelta = new Vector2(260.0f, 130.0f);
            }
        }

        /// <summary>
        /// Gives the card its selected look without raising OnBattleshipButtonClicked. It uses the
        /// not-hovered rotation, because no pointer is over the card.
        /// </summary>
        public void Select()
        {
            isClicked = true;

            HoverClickState(false);
            ClickState();
        }

        public void Deselect()
        {
            isClicked = false;
            // With isClicked now false, the exit handler drops to the normal or locked look,
            // raises the hover event with an empty string and resets the cursor.
            OnPointerExit(null);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (OnBattleshipButtonHovered != null)
            {
                OnBattleshipButtonHovered(startingBattleshipId);
            }

            // A clicked card keeps its selected visuals and only turns to the hovered rotation.
            if (isClicked)
            {
                HoverClickState(true);
                ClickState();

                if (playSound)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Gen);
                }

                if (MouseFeedback.Instance != null)
                    MouseFeedback.Instance.SetCursor(CursorsConfig.ClickableCursor);
            }
            else if (isUnlocked)
            {
                HoverState();

                if (playSound)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Gen);
                }

                if (MouseFeedback.Instance != null)
                    MouseFeedback.Instance.SetCursor(CursorsConfig.ClickableCursor);
            }
            else
            {
                // A locked card gets its hint animation but no hover sound and no cursor change.
                LockHoverState();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (OnBattleshipButtonHovered != null)
            {
                OnBattleshipButtonHovered("");
            }

            // A clicked card returns to its selected rest rotation instead of the normal look.
            if (isClicked)
            {
                HoverClickState(false);
                ClickState();
            }
            else if (isUnlocked)
            {
                NormalState();
            }
            else
            {
                LockState();
            }

            // The cursor is reset on every exit, even for locked cards whose enter handler never
            // changed it.
            if (MouseFeedback.Instance != null)
                MouseFeedback.Instance.ResetAll();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicking a card that is already selected, or a locked card, only plays the refusal
            // sound.
            if (!isClicked && isUnlocked)
            {
                if (OnBattleshipButtonClicked != null)
                {
                    // The listener runs before isClicked is set, so during the callback this card
                    // still reports itself as not clicked.
                    OnBattleshipButtonClicked(startingBattleshipId);
                }

                isClicked = true;

                HoverClickState(true);
                ClickState();

                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Validate_Gen);

                if (MouseFeedback.Instance != null)
                    MouseFeedback.Instance.ResetAll();
            }
            else
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Action_Impossible_Gen);
            }

        }

        /// <summary>
        /// All tweens start together and last 0.15 s. The rotation back to identity is only added
        /// when the model is not already there, and it slerps from the rotation captured when the
        /// state begins. The badges stop blocking raycasts at once rather than when their fade
        /// finishes.
        /// </summary>
        private void LockState()
        {
            CleanStateSequence();

            stateSequence = DOTween.Sequence();
            stateSequence.SetUpdate(true);

            Quaternion initRotation = battleshipModel.localRotation;
            if (initRotation != Quaternion.Euler(0, 0, 0))
            {
                stateSequence.Insert(0.0f,
                                     DOTween.To(
                                         x =>
                                         {
                                             battleshipModel.localRotation = Quaternion.Slerp(initRotation, Quaternion.Euler(0, 0, 0), x);
                                         },
                                         0, 1, 0.15f));
            }

            stateSequence.Insert(0.0f, battleshipModelImage.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultBlack.EWithAlpha(0.50f), 0.15f));
            stateSequence.Insert(0.0f, background.DOColor(GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EDarken(0.50f, 0.125f), 0.15f));
            stateSequence.Insert(0.0f, infoToUnlock.DOFade(0.0f, 0.15f));
            stateSequence.Insert(0.0f, infoToUnlock.rectTransform.DOAnchorPosY(intitialLockPosition.y, 0.15f));

            stateSequence.Insert(0.0f, lockImage.DOFade(1.0f, 0.15f));
            stateSequence.Insert(0.0f, battleshipModelImageContour.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, logo.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultBlack.EWithAlpha(0.00f), 0.15f));
            stateSequence.Insert(0.0f, hullBarsContainer.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, badgesContainer.DOFade(0.0f, 0.15f));
            badgesContainer.blocksRaycasts = false;
            badgesContainer.interactable = false;
        }

        /// <summary>
        /// Same as LockState, except that the model image is less transparent, the background is
        /// darkened less, and the unlock hint fades in while sliding 10 units above its initial
        /// position.
        /// </summary>
        private void LockHoverState()
        {
            CleanStateSequence();

            stateSequence = DOTween.Sequence();
            stateSequence.SetUpdate(true);

            Quaternion initRotation = battleshipModel.localRotation;
            if (initRotation != Quaternion.Euler(0, 0, 0))
            {
                stateSequence.Insert(0.0f,
                                     DOTween.To(
                                         x =>
                                         {
                                             battleshipModel.localRotation = Quaternion.Slerp(initRotation, Quaternion.Euler(0, 0, 0), x);
                                         },
                                         0, 1, 0.15f));
            }

            stateSequence.Insert(0.0f, battleshipModelImage.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultBlack.EWithAlpha(0.75f), 0.15f));
            stateSequence.Insert(0.0f, background.DOColor(GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EDarken(0.25f, 0.125f), 0.15f));
            stateSequence.Insert(0.0f, infoToUnlock.DOFade(1.0f, 0.15f));
            stateSequence.Insert(0.0f, infoToUnlock.rectTransform.DOAnchorPosY(intitialLockPosition.y + 10.0f, 0.15f));

            stateSequence.Insert(0.0f, lockImage.DOFade(1.0f, 0.15f));
            stateSequence.Insert(0.0f, battleshipModelImageContour.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, logo.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultBlack.EWithAlpha(0.00f), 0.15f));
            stateSequence.Insert(0.0f, hullBarsContainer.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, badgesContainer.DOFade(0.0f, 0.15f));
            badgesContainer.blocksRaycasts = false;
            badgesContainer.interactable = false;
        }

        /// <summary>
        /// Plays in stages over 0.45 s. The top and left border lines empty during 0 to 0.15 s, the
        /// right and bottom lines during 0.15 to 0.3 s, and then the triangle fades out and slides
        /// back to its hover anchor during 0.3 to 0.45 s. The model color and background fade use
        /// the full 0.45 s.
        /// </summary>
        private void NormalState()
        {
            CleanStateSequence();

            stateSequence = DOTween.Sequence();
            stateSequence.SetUpdate(true);

            Quaternion initRotation = battleshipModel.localRotation;
            if (initRotation != Quaternion.Euler(0, 0, 0))
            {
                stateSequence.Insert(0.0f,
                                     DOTween.To(
                                         x =>
                                         {
                                             battleshipModel.localRotation = Quaternion.Slerp(initRotation, Quaternion.Euler(0, 0, 0), x);
                                         },
                                         0, 1, 0.15f));
            }

            stateSequence.Insert(0.0f, battleshipModelImage.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultNeutral, 0.45f));
            stateSequence.Insert(0.0f, background.DOFade(0.125f, 0.45f));

            stateSequence.Insert(0.0f, topLine.DOFillAmount(0, 0.15f));
            stateSequence.Insert(0.0f, leftLine.DOFillAmount(0, 0.15f));

            stateSequence.Insert(0.15f, rightLine.DOFillAmount(0, 0.15f));
            stateSequence.Insert(0.15f, bottomLine.DOFillAmount(0, 0.15f));

            stateSequence.Insert(0.3f, triangle.DOFade(0.0f, 0.15f));
            stateSequence.Insert(0.3f, ((RectTransform)triangle.transform).DOAnchorPos(trianglePositionHover.anchoredPosition, 0.15f));

            stateSequence.Insert(0.0f, lockImage.DOFade(0.0f, 0.15f));
            stateSequence.Insert(0.0f, battleshipModelImageContour.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, infoToUnlock.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, hullBarsContainer.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, logo.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultBlack.EWithAlpha(0.25f), 0.15f));

            stateSequence.Insert(0.0f, badgesContainer.DOFade(1.0f, 0.15f));
            badgesContainer.blocksRaycasts = true;
            badgesContainer.interactable = true;
        }

        /// <summary>
        /// Unlike the other states, this one always adds the rotation tween, toward the hovered
        /// transform's rotation. The triangle fades in at its hover anchor while the border lines
        /// retract in the same two stages as NormalState.
        /// </summary>
        private void HoverState()
        {
            CleanStateSequence();

            stateSequence = DOTween.Sequence();
            stateSequence.SetUpdate(true);

            Quaternion initRotation = battleshipModel.localRotation;
            stateSequence.Insert(0.0f,
                                 DOTween.To(
                                     x =>
                                     {
                                         battleshipModel.localRotation = Quaternion.Slerp(initRotation, hoveredBattleshipModelTransform.localRotation, x);
                                     },
                                     0, 1, 0.15f));
            stateSequence.Insert(0.0f, battleshipModelImage.DOFade(1.0f, 0.45f));
            stateSequence.Insert(0.0f, background.DOFade(0.25f, 0.45f));

            stateSequence.Insert(0.0f, triangle.DOFade(1.0f, 0.15f));
            stateSequence.Insert(0.0f, ((RectTransform)triangle.transform).DOAnchorPos(trianglePositionHover.anchoredPosition, 0.15f));

            stateSequence.Insert(0.0f, topLine.DOFillAmount(0, 0.15f));
            stateSequence.Insert(0.0f, leftLine.DOFillAmount(0, 0.15f));

            stateSequence.Insert(0.15f, rightLine.DOFillAmount(0, 0.15f));
            stateSequence.Insert(0.15f, bottomLine.DOFillAmount(0, 0.15f));

            stateSequence.Insert(0.0f, lockImage.DOFade(0.0f, 0.15f));
            stateSequence.Insert(0.0f, battleshipModelImageContour.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, infoToUnlock.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, hullBarsContainer.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, logo.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultNeutral.EWithAlpha(0.25f), 0.15f));

            stateSequence.Insert(0.0f, badgesContainer.DOFade(1.0f, 0.15f));
            badgesContainer.blocksRaycasts = true;
            badgesContainer.interactable = true;
        }

        /// <summary>
        /// Replaces the current animation with a new sequence that holds only a 0.25 s rotation.
        /// The target is the hovered rotation when _hovered is true, and otherwise the selected
        /// rest rotation.
        /// </summary>
        private void HoverClickState(bool _hovered)
        {
            CleanStateSequence();

            stateSequence = DOTween.Sequence();
            stateSequence.SetUpdate(true);

            Quaternion initRotation = battleshipModel.localRotation;
            Quaternion finalRotation = hoveredClickedBattleshipModelTransform.localRotation;

            if (_hovered)
            {
                finalRotation = hoveredBattleshipModelTransform.localRotation;
            }

            stateSequence.Insert(0.0f,
                                 DOTween.To(
                                     x =>
                                     {
                                         battleshipModel.localRotation = Quaternion.Slerp(initRotation, finalRotation, x);
                                     },
                                     0, 1, 0.25f));
        }

        /// <summary>
        /// Adds to the sequence HoverClickState has just created, so the two calls must be made
        /// together and in that order. The border lines fill in the reverse order of NormalState:
        /// right and bottom during 0.15 to 0.3 s, then top and left during 0.3 to 0.45 s, ending as
        /// the triangle reaches its clicked anchor.
        /// </summary>
        private void ClickState()
        {
            // Hull bar counts and values are refreshed from the current run state each time the
            // card enters its selected look.
            RefreshHullBars();

            stateSequence.Insert(0.0f, battleshipModelImage.DOFade(1.0f, 0.45f));
            stateSequence.Insert(0.0f, background.DOFade(0.5f, 0.45f));

            stateSequence.Insert(0.0f, triangle.DOFade(1.0f, 0.15f));
            stateSequence.Insert(0.0f, ((RectTransform)triangle.transform).DOAnchorPos(trianglePositionClicked.anchoredPosition, 0.15f));

            stateSequence.Insert(0.15f, rightLine.DOFillAmount(1.0f, 0.15f));
            stateSequence.Insert(0.15f, bottomLine.DOFillAmount(1.0f, 0.15f));

            stateSequence.Insert(0.3f, topLine.DOFillAmount(1.0f, 0.15f));
            stateSequence.Insert(0.3f, leftLine.DOFillAmount(1.0f, 0.15f));

            stateSequence.Insert(0.0f, lockImage.DOFade(0.0f, 0.15f));
            stateSequence.Insert(0.0f, battleshipModelImageContour.DOFade(1.0f, 0.15f));

            stateSequence.Insert(0.0f, infoToUnlock.DOFade(0.0f, 0.15f));

            stateSequence.Insert(0.0f, hullBarsContainer.DOFade(1.0f, 0.15f));

            stateSequence.Insert(0.0f, logo.DOColor(GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(0.25f), 0.15f));

            stateSequence.Insert(0.0f, badgesContainer.DOFade(1.0f, 0.15f));
            badgesContainer.blocksRaycasts = true;
            badgesContainer.interactable = true;
        }

        /// <summary>
        /// Destroys the existing badges and creates one for each chapter from 1 to CHAPTER_NUMBER
        /// inclusive, passing each badge its chapter number and this ship's id.
        /// </summary>
        public void RefreshChapterBadges()
        {
            badgesContainer.transform.DestroyChildren();

            for (int i = 1; i <= ChapterSelectionUI.CHAPTER_NUMBER; i++)
            {
                ChapterBadgeUI chapterBadgeUI = Instantiate(badgeUIPrefab, badgesContainer.transform);
                chapterBadgeUI.Init(i, StartingBattleshipId);
            }
        }

        public void RefreshHullBars()
        {
            // The number of visible bars is the HullBar upgrade level plus one. For example, level
            // 2 shows three bars and hides any others in the array.
            var initialStructures = CurrentBattleshipState.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.HullBar) + 1;
            // The cast truncates the value, so a StructuresLife of 4.7 is displayed as 4 on every
            // visible bar.
            var currentStructure = (int) CurrentBattleshipState.StructuresLife;
            
            var i = 0;
            foreach (var hullBar in hullBars)
            {
                if (i < initialStructures)
                {
                    hullBar.gameObject.SetActive(true);
                    // The true argument lets the text be found even when it sits on an inactive
                    // child.
                    hullBar.GetComponentInChildren<TextMeshProUGUI>(true).text = currentStructure.ToString();
                }
                else
                {
                    hullBar.gameObject.SetActive(false);
                }
                i++;
            }
        }

        /// <summary>
        /// Kills the sequence only while it is still active, and clears the reference in every
        /// case, so callers can run it repeatedly.
        /// </summary>
        public void CleanStateSequence()
        {
            if (stateSequence != null && stateSequence.IsActive())
                stateSequence.Kill();

            stateSequence = null;
        }

        /// <summary>
        /// Stops any running tween so that it no longer updates components of this destroyed card.
        /// </summary>
        private void OnDestroy()
        {
            CleanStateSequence();
        }
    }
}

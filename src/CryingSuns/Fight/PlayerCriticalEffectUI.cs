/*
 * Shows one icon for a single critical type and room on a team's battleship. Init takes the player
 * or enemy state from Battlefield.Instance according to the team, subscribes to critical removal,
 * and then refreshes visibility, counter, icon and label. The icon is visible while the state
 * reports a matching critical or forceActive is set; unlabelled fire icons also show extra counter
 * marks. BuildApearingSequence clones this icon as a labelled, forced-visible copy that grows in
 * the centre, then shrinks and fades; on completion the clone is destroyed and this icon is
 * refreshed. Hovering shows the first matching critical in the command center's info popup.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Internationalization = CryingSuns.Tools.Internationalization;


namespace CryingSuns.Fight
{
    using System.Collections.Generic;  
    /// <summary>
    /// Used for Player Critical outlined Icon (unit|battleship|gun)
    /// </summary>
    public class PlayerCriticalEffectUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        #region Fields
        private const int NO_TEXT_WIDTH = 32;
        private const int WITH_TEXT_WIDTH = 64;

        public CriticalEffectType CriticalType => criticalType;
        public BattleshipRoom BattleshipRoom => battleshipRoom;

        [SerializeField] CriticalEffectType criticalType;
        [SerializeField] BattleshipRoom battleshipRoom;
        [SerializeField] Team team;
        /// <summary>
        /// Grows with the background of each counter mark that RefreshCounter creates.
        /// </summary>
        [SerializeField] List<Image> imageFullColor = null;
        [SerializeField] CriticalCounterViz counterVizPrefab;
        [SerializeField] Transform counterHolder;
        [SerializeField] Image timerImage;
        [SerializeField] Internationalization.UITranslate label;
        [SerializeField] Image icon;
        [SerializeField] CanvasGroup canvasGroup;

        [SerializeField] Sprite dockIcon;
        [SerializeField] Sprite fireIcon;

        [SerializeField] bool isLabelDisplayed = false;
        /// <summary>
        /// Overwritten from the ship state on each RefreshCounter once a state is assigned.
        /// </summary>
        [SerializeField] int counterCount = 0;
        /// <summary>
        /// Makes ShouldBeVisible true whatever the count; only appearing clones set it.
        /// </summary>
        [SerializeField] bool forceActive = false;

        private BattleshipStateForFight battleshipStateForFight = null;
        DG.Tweening.Sequence visibilityChangeSequence = null;



        /// <summary>
        /// Get Current Battleship's first Critical Effect with current critical type
        /// null if there is no Battlefield or BattleshipStateForFight
        /// </summary>
        public CriticalEffect FirstCriticalEffect
        {
            get
            {
                if (Battlefield.HasInstance)
                {
                    if(battleshipStateForFight == null)
                    {
                        // The condition is false here by construction, so the assert always fails;
                        // the getter still returns null afterwards.
                        UnityEngine.Assertions.Assert.IsTrue(battleshipStateForFight != null, "Battleship state for Fight should exists when requiring its first critical effect");
                        return null;
                    }

                    return battleshipStateForFight.GetFirstCriticalEffect(criticalType, battleshipRoom);
                }
                else
                    return null;
            }
        }
        #endregion Fields
        #region Functions
        #region Init/End
        /// <summary>
        /// Null arguments keep the serialized values; Battlefield.Instance must exist, because it
        /// provides the ship state.
        /// </summary>
        public void Init(CriticalEffectType? _overridingCriticalType = null, Team? _team = null)
        {
            if (_overridingCriticalType != null)
                criticalType = _overridingCriticalType.Value;
            if (_team.HasValue)
                team = _team.Value;

            if (team == Team.player)
                battleshipStateForFight = Battlefield.Instance.PlayerBattleship;
            else
                battleshipStateForFight = Battlefield.Instance.EnemyBattleship;

            // Only removal is subscribed; additions reach this icon through the appearing
            // sequence, whose OnComplete calls RefreshUIState.
            battleshipStateForFight.OnCriticalRemoved += OnCriticalRemovedCb;

            // A zero duration applies the initial state without a transition.
            RefreshUIState(0);

            // A labelled copy drops the counter marks it inherited when it was cloned.
            if (isLabelDisplayed)
                HierarchyTools.DestroyChildren(counterHolder, 0, false, false);

            RefreshSize();

            RefreshIcon();
            RefreshLabel();
        }

        public void RefreshSize()
        {
            if (isLabelDisplayed)
            {
                if (label != null)
                    label.gameObject.SetActive(true);
            }
            else
            {
                if (label != null)
                    label.gameObject.SetActive(false);
            }
        }
        public void RefreshIcon()
        {
            icon.sprite = GetIconSprite();
            // Enemy icons are mirrored by setting x scale to -1; the scale is never set back to 1
            // for player icons.
            if (team == Team.enemy)
                icon.transform.localScale = new Vector3(-1, 1, 1);
        }
        public void RefreshLabel()
        {
            if (isLabelDisplayed == true && label != null)
            {
                label.UpdateKey(criticalType.GetNameKey());
                if (team == Team.enemy)
                {
                    label.transform.localScale = new Vector3(-1, 1, 1);
                }
            }
        }

        /// <summary>
        /// Convert criticalEffectType into the matching sprite
        /// </summary>
        /// <returns></returns>
        public Sprite GetIconSprite()
        {
            Sprite _sprite = null;

            // Only damages and fire have sprites; any other type logs a warning and yields a null
            // sprite.
            switch (criticalType)
            {
                case CriticalEffectType.damages:
                    _sprite = dockIcon;
                    break;
                case CriticalEffectType.fire:
                    _sprite = fireIcon;
                    break;
                default:
                    Debug.LogWarning("Can't find any icon for critical " + criticalType);
                    break;
            }

            return _sprite;
        }

        void OnDestroy()
        {
            CleanVisibilityChangeSequence();

            if (battleshipStateForFight != null)
                battleshipStateForFight.OnCriticalRemoved -= OnCriticalRemovedCb;
        }
        #endregion Init/End

        public DG.Tweening.Sequence BuildApearingSequence()
        {
            // Instantiate copies this component's serialized fields, so the clone starts with the
            // same type, room and team.
            var _criticalAppearingUI = Instantiate(this, transform.parent.parent);
            _criticalAppearingUI.forceActive = true;
            _criticalAppearingUI.isLabelDisplayed = true;
            // The clone runs its own Init, so it subscribes to the state, and its OnDestroy
            // unsubscribes it.
            _criticalAppearingUI.Init(null, team);
            // The clone stays hidden until the sequence's callback at 0.01 s turns it on.
            _criticalAppearingUI.gameObject.SetActive(false);

            RectTransform _criticalTransform = _criticalAppearingUI.transform as RectTransform;
            CanvasGroup _criticalCanvasGroup = _criticalAppearingUI.GetComponent<CanvasGroup>();
            RectTransform _emplacementTransform = transform as RectTransform;

            // Centred anchors with a zero anchoredPosition put the clone at the middle of its
            // parent.
            _criticalTransform.anchorMax = new Vector2(.5f, .5f);
            _criticalTransform.anchorMin = new Vector2(.5f, .5f);
            _criticalTransform.anchoredPosition = Vector2.zero;
            // Ignoring layout keeps the parent's layout group from placing the clone among the
            // real icons.
            _criticalTransform.GetComponent<LayoutElement>().ignoreLayout = true;
            // The clone does not block raycasts, so it cannot steal pointer events from the icons
            // under it.
            _criticalCanvasGroup.blocksRaycasts = false;
            _criticalTransform.SetParent(_emplacementTransform.parent);

            // Timeline: 0 to 0.3 s the clone scales to 5; at 0.6 s it starts fading to 0, scaling
            // back to 1 and moving for 0.5 s, so it ends at 1.1 s. SetUpdate(true) runs the
            // sequence independent of Time.timeScale.
            var _sequence = DG.Tweening.DOTween.Sequence()
                .Insert(0, _criticalTransform.DOScale(5, 0.3f))
                .InsertCallback(0.01f, () => { _criticalAppearingUI.gameObject.SetActive(true); })
                .Insert(0.6f, _criticalCanvasGroup.DOFade(0, 0.5f))
                .Insert(0.6f, _criticalTransform.DOScale(1, 0.5f))
                .Insert(0.6f, _criticalTransform.DOAnchorPos(_emplacementTransform.position, 0.5f))
                .OnComplete(() =>
                {
                    Destroy(_criticalAppearingUI.gameObject);

                    RefreshUIState();
                })
                .SetUpdate(true);

            // Returned paused so the caller chooses when to start it; CriticalUIManager plays it
            // right away.
            _sequence.Pause();

            return _sequence;
        }

        #region Callbacks
        void OnCriticalRemovedCb(BattleshipStateForFight _battleshipStateForFight, CriticalEffect _effect)
        {
            // Only removals of this icon's own type and room trigger a refresh.
            if (_effect.type == criticalType && _effect.battleshipRoom == this.battleshipRoom)
                RefreshUIState();
        }
        void RefreshUIState(float _transitionDurationInSec = 0.15f)
        {
            // The counter marks are used only by fire icons that show no label.
            bool _shouldShowCounter = criticalType == CriticalEffectType.fire && !isLabelDisplayed;

            UpdateTimer();
            if (_shouldShowCounter == true)
                RefreshCounter();
            UpdateInteractionState(_transitionDurationInSec);
            RefreshVisibilityState(_transitionDurationInSec);
        }
        #endregion Callbacks

        #region UIUpdates
        /// <summary>
        /// should this UI be shown
        /// </summary>
        private bool ShouldBeVisible()
        {
            int _criticalTypeCount = battleshipStateForFight.GetCriticalEffectCount(criticalType, battleshipRoom);

            // forceActive keeps an appearing clone visible even when no matching critical exists.
            return forceActive || _criticalTypeCount > 0;
        }
        #region Counter
        /// <summary>
        /// Keeps one mark per critical beyond the first, since the icon itself stands for the
        /// first. Child k gets value k+1 and is shown when that value is at most the count.
        /// Example: with a count of 3 and one child, the child (value 2) is shown and one more mark
        /// is created; with a count of 1, every child is hidden.
        /// </summary>
        void RefreshCounter()
        {
            if (counterHolder != null)
            {
                if (battleshipStateForFight != null)
                    counterCount = battleshipStateForFight.GetCriticalEffectCount(criticalType, battleshipRoom);

                int _eachChildrenWillBecomeFtl = 1;
                foreach (var _child in counterHolder)
                {
                    _eachChildrenWillBecomeFtl++;
                    bool _shouldBeVisible = _eachChildrenWillBecomeFtl <= counterCount;
                    (_child as Transform).gameObject.SetActive(_shouldBeVisible);
                }

                for (; _eachChildrenWillBecomeFtl < counterCount; _eachChildrenWillBecomeFtl++)
                {
                    CriticalCounterViz _instantiatedCounterViz = Instantiate(counterVizPrefab, counterHolder);
                    imageFullColor.Add(_instantiatedCounterViz.Background);
                }
            }
        }
        #endregion End Counter

        void UpdateTimer()
        {
            // Reads the first matching critical's timer completion into the fill amount, or
            // empties the fill when there is no critical or no timer.
            if (FirstCriticalEffect != null && FirstCriticalEffect.HasTimer)
                timerImage.fillAmount = FirstCriticalEffect.TimerCompletion;
            else if (timerImage != null)
                timerImage.fillAmount = 0;
        }

        /// <summary>
        /// Kills the sequence only if it is still active, but always clears the reference.
        /// </summary>
        void CleanVisibilityChangeSequence()
        {
            if (visibilityChangeSequence != null && visibilityChangeSequence.IsActive())
                visibilityChangeSequence.Kill();
            visibilityChangeSequence = null;
        }

        void RefreshVisibilityState(float _transitionDurationInSec = 0.15f)
        {
            // A deactivated GameObject also stops Update, so the timer fill freezes until the icon
            // becomes visible again.
            if (ShouldBeVisible())
            {
                CleanVisibilityChangeSequence();
                this.gameObject.SetActive(true);
                canvasGroup.alpha = 1;
            }
            else
            {
                // Disable
                this.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Sets the component's own CanvasGroup alpha to 1 or 0 to match ShouldBeVisible; the
        /// duration is not used.
        /// </summary>
        public void UpdateInteractionState(float _transitionDurationInSec)
        {
            if (ShouldBeVisible())
            {
                GetComponent<CanvasGroup>().alpha = 1;
            }
            else
            {
                GetComponent<CanvasGroup>().alpha = 0;
            }
        }

        /// <summary>
        /// Keeps the timer fill in step with the critical each frame while the icon is active.
        /// </summary>
        void Update()
        {
            UpdateTimer();
        }
        #endregion End UIUpdates

        #region Interactions
        public void OnPointerEnter(PointerEventData eventData)
        {
            //Display Critical popup
            if (FirstCriticalEffect != null)
                CommandCenterView.Instance.UnitInfoPopupUI.Show(FirstCriticalEffect, transform as RectTransform, transform.parent as RectTransform);
        }

        /// <summary>
        /// True only while the state holds a critical that matches this icon's type and room.
        /// </summary>
        bool IsActive()
        {
            return FirstCriticalEffect != null;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The popup is hidden on exit only when a matching critical still exists.
            if (IsActive())
            {
                CommandCenterView.Instance.UnitInfoPopupUI.Hide();
            }
        }
        #endregion Interactions

        #endregion Functions
    }
}

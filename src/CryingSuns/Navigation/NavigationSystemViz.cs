/*
 * Draws one star-map system and keeps the alert level it shows apart from the model's. Init binds
 * it to a NavigationSystem, copies the model's level, sets the color and subscribes to tutorial
 * hiding. During a graph-wide propagation the shown level is raised through
 * RefreshSystemVisibleAlertLevel, never past the model's, while AlertLevelBreforePropagation stays
 * frozen. When SetGraphPropagationInProgress(false) ends the propagation, the shown level snaps to
 * the model's, with animation and sound. StartPropagating relays a numbered wave across every
 * link, and the id stored per system stops a wave from passing through the same system twice,
 * while pointer events show the hover sprite and are forwarded through the three events.
 */
using System.Collections.Generic;
using CryingSuns.Tools.Audio;
using DG.Tweening;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CryingSuns.Navigation
{
    /// <summary>
    /// A system of the star map: shows the alert level the player has seen so far (it catches up with
    /// the model while the alert propagates along the links), the hover state and the visibility feedback,
    /// and reports clicks and hovers to the graph.
    /// </summary>
    public class NavigationSystemViz : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private SpriteRenderer systemSprite;

        [SerializeField]
        private SpriteRenderer hoverSprite;

        /// <summary>
        /// Seconds the color tween takes when a level change is animated.
        /// </summary>
        [SerializeField]
        private float alertChangeDuration = 0.5f;

        /// <summary>
        /// Peak size of the visibility pulse as a multiple of the rest scale; 1.5 grows the sprite
        /// by half.
        /// </summary>
        [SerializeField]
        private float visibilityFeedbackScale = 1.5f;

        /// <summary>
        /// Whole pulse length, split evenly between growing and shrinking.
        /// </summary>
        [SerializeField]
        private float visibilityFeedbackDuration = 0.5f;

        public event UnityAction<NavigationSystemViz, PointerEventData.InputButton> OnClicked;

        public event UnityAction<NavigationSystemViz> OnSystemHoveredOn;

        public event UnityAction OnSystemHoveredOff;

        /// <summary>
        /// Shared by every system so each new wave gets a fresh id: 1, 2, 3 and so on; 0 is never
        /// given, so it means that no wave has passed yet.
        /// </summary>
        private static int lastPropagationIdGiven = 0;

        private readonly List<NavigationSystemLinkViz> links = new List<NavigationSystemLinkViz>();

        /// <summary>
        /// Id of the last wave this system relayed; Init resets it to 0.
        /// </summary>
        private int lastPropagationId = 0;

        private bool graphPropagationInProgress = false;

        /// <summary>
        /// Rest scale of the sprite, captured in Init; the pulse starts from it and returns to it.
        /// </summary>
        private Vector3 systemSpriteScale = Vector3.one;

        private Tween colorTween;

        private Sequence visibilitySequence;

        public NavigationSystem SystemModel { get; private set; }

        /// <summary>
        /// The alert level shown on the map.
        /// </summary>
        public NavigationAlertLevel VisibleAlertLevel { get; private set; }

        /// <summary>
        /// The alert level shown when the current graph propagation started; the links read it to know
        /// which way the alert goes.
        /// </summary>
        public NavigationAlertLevel AlertLevelBreforePropagation { get; private set; }

        public Fsm FiniteStateMachine
        {
            get
            {
                // Looked up on each read; null when the object has no PlayMakerFSM.
                PlayMakerFSM fsm = GetComponent<PlayMakerFSM>();
                return fsm != null ? fsm.Fsm : null;
            }
        }

        public void Init(NavigationGraphViz _graphViz, NavigationSystem _systemModel)
        {
            // Drops the handler on a previous model so that a repeated Init stops listening to it.
            if (SystemModel != null)
            {
                SystemModel.OnHiddenForTutoChanged -= OnHiddenForTutoChangedCb;
            }

            SystemModel = _systemModel;
            name = "System " + SystemModel.Name;
            transform.localPosition = _graphViz.ModelToUIPosition(SystemModel.position);

            links.Clear();
            lastPropagationId = 0;
            graphPropagationInProgress = false;
            // Starts in step with the model, shown without feedback.
            VisibleAlertLevel = SystemModel.AlertLevel;
            AlertLevelBreforePropagation = VisibleAlertLevel;

            if (systemSprite != null)
            {
                systemSpriteScale = systemSprite.transform.localScale;
            }

            if (hoverSprite != null)
            {
                hoverSprite.gameObject.SetActive(false);
            }

            RefreshColor(false);

            // The handler stays subscribed while the object is inactive, which lets a hidden
            // system be shown again.
            SystemModel.OnHiddenForTutoChanged += OnHiddenForTutoChangedCb;
            RefreshHiddenFromTuto();
        }

        private void OnDestroy()
        {
            if (SystemModel != null)
            {
                SystemModel.OnHiddenForTutoChanged -= OnHiddenForTutoChangedCb;
            }

            KillTween(colorTween);
            KillTween(visibilitySequence);
        }

        #region links

        public void AddLinkTo(NavigationSystemLinkViz _link)
        {
            // Each link is kept once, so the walk over links visits it once per wave.
            if (!links.Contains(_link))
            {
                links.Add(_link);
            }
        }

        public bool IsLinkedTo(NavigationSystem _system)
        {
            foreach (NavigationSystemLinkViz link in links)
            {
                // The other end of the link is whichever system is not this one.
                NavigationSystemViz other = link.FirstSystem == this ? link.SecondSystem : link.FirstSystem;

                if (other != null && other.SystemModel == _system)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region alert propagation

        public void SetGraphPropagationInProgress(bool _propagationInProgress)
        {
            // A repeated call with the same value does nothing, so the frozen level is not
            // overwritten in the middle of a propagation.
            if (_propagationInProgress == graphPropagationInProgress)
            {
                return;
            }

            graphPropagationInProgress = _propagationInProgress;

            if (graphPropagationInProgress)
            {
                // Freezes the level shown at the start, so it can be compared against while the
                // shown level changes.
                AlertLevelBreforePropagation = VisibleAlertLevel;
            }
            else
            {
                // the propagation is over: the map shows the model's level again
                RefreshSystemVisibleAlertLevel(true);
                AlertLevelBreforePropagation = VisibleAlertLevel;
            }
        }

        public bool HasAlreadyPropagated(int _propagationId)
        {
            return lastPropagationId == _propagationId;
        }

        /// <summary>
        /// Starts the propagation along every link of this system; -1 starts a new propagation.
        /// </summary>
        public void StartPropagating(int _propagationId)
        {
            if (_propagationId == -1)
            {
                // -1 asks for a new wave; e.g. the third wave ever started gets id 3.
                _propagationId = ++lastPropagationIdGiven;
            }

            // A wave that comes back through a cycle of links stops here, since this system
            // already holds its id.
            if (HasAlreadyPropagated(_propagationId))
            {
                return;
            }

            // Stored before the links run, so a wave that reaches this system again, even during
            // this loop, is stopped.
            lastPropagationId = _propagationId;

            foreach (NavigationSystemLinkViz link in links)
            {
                link.StartPropagating(this, _propagationId);
            }
        }

        public void RefreshSystemVisibleAlertLevel(bool _withFeedback)
        {
            RefreshSystemVisibleAlertLevel(SystemModel.AlertLevel, _withFeedback);
        }

        /// <summary>
        /// Shows _alertLevel on the map, never above the level the model has reached.
        /// </summary>
        public void RefreshSystemVisibleAlertLevel(NavigationAlertLevel _alertLevel, bool _withFeedback)
        {
            // Clamped to the model's level: asking for Hostile while the model is at Suspicious
            // shows Suspicious, and lower requests are shown as given.
            NavigationAlertLevel alertLevel = _alertLevel > SystemModel.AlertLevel ? SystemModel.AlertLevel : _alertLevel;
            NavigationAlertLevel previousAlertLevel = VisibleAlertLevel;

            VisibleAlertLevel = alertLevel;

            // Outside a propagation the frozen level simply follows the shown one.
            if (!graphPropagationInProgress)
            {
                AlertLevelBreforePropagation = alertLevel;
            }

            RefreshColor(_withFeedback);

            // Sound plays only when feedback is asked for and the shown level really changes.
            if (_withFeedback && alertLevel != previousAlertLevel)
            {
                TriggerAlertChangeSound(alertLevel, previousAlertLevel);
            }
        }

        private void TriggerAlertChangeSound(NavigationAlertLevel _alertLevel, NavigationAlertLevel _previousAlertLevel)
        {
            // A change to Allied always plays its sound; otherwise only a rise to Suspicious or
            // Hostile does, so e.g. Hostile to Suspicious is silent.
            if (_alertLevel == NavigationAlertLevel.Allied)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationSystemAlertToAllied);
            }
            else if (_alertLevel > _previousAlertLevel && _alertLevel == NavigationAlertLevel.Suspicious)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationSystemAlertRiseToSuspicious);
            }
            else if (_alertLevel > _previousAlertLevel && _alertLevel == NavigationAlertLevel.Hostile)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NavigationSystemAlertRiseToHostile);
            }
        }

        private void RefreshColor(bool _animate)
        {
            if (systemSprite == null)
            {
                return;
            }

            // A running color tween is killed first, so an older target color cannot finish after
            // the new one.
            KillTween(colorTween);
            colorTween = null;

            Color color = VisibleAlertLevel.GetColor();

            if (_animate)
            {
                // Animated over alertChangeDuration; without animation the color is set at once.
                colorTween = systemSprite.DOColor(color, alertChangeDuration);
            }
            else
            {
                systemSprite.color = color;
            }
        }

        #endregion

        #region visibility

        public void AknowledgeVisibilityChangeFeedbackIfNeeded()
        {
            // Plays only when the model's visibility differs from the last one seen; the model is
            // told before the pulse starts.
            if (SystemModel.LastVisibilitySeen != SystemModel.Visibility)
            {
                SystemModel.VisibilityAcknowledged();
                PlayVisibilityChangeFeedback();
            }
        }

        private void PlayVisibilityChangeFeedback()
        {
            if (systemSprite == null)
            {
                return;
            }

            KillTween(visibilitySequence);

            Transform spriteTransform = systemSprite.transform;
            // Reset to the rest scale because a killed pulse may have left the sprite enlarged.
            spriteTransform.localScale = systemSpriteScale;

            visibilitySequence = DOTween.Sequence();
            // With 1.5 and 0.5 the sprite grows to 1.5 times its size in 0.25 s, then shrinks back
            // in 0.25 s.
            visibilitySequence.Append(spriteTransform.DOScale(systemSpriteScale * visibilityFeedbackScale, visibilityFeedbackDuration / 2));
            visibilitySequence.Append(spriteTransform.DOScale(systemSpriteScale, visibilityFeedbackDuration / 2));
        }

        #endregion

        #region hover and click

        public void SetHoverColor(Color _color)
        {
            if (hoverSprite != null)
            {
                hoverSprite.color = _color;
            }
        }

        public void OnPointerClick(PointerEventData _eventData)
        {
            if (OnClicked != null)
            {
                // The button is passed on so listeners can tell one mouse button from another.
                OnClicked(this, _eventData.button);
            }
        }

        public void OnPointerEnter(PointerEventData _eventData)
        {
            if (hoverSprite != null)
            {
                hoverSprite.gameObject.SetActive(true);
            }

            if (OnSystemHoveredOn != null)
            {
                OnSystemHoveredOn(this);
            }
        }

        public void OnPointerExit(PointerEventData _eventData)
        {
            if (hoverSprite != null)
            {
                hoverSprite.gameObject.SetActive(false);
            }

            if (OnSystemHoveredOff != null)
            {
                OnSystemHoveredOff();
            }
        }

        #endregion

        private void OnHiddenForTutoChangedCb(NavigationSystem _system)
        {
            RefreshHiddenFromTuto();
        }

        private void RefreshHiddenFromTuto()
        {
            // Hides the whole object, which also stops its pointer events.
            gameObject.SetActive(!SystemModel.HiddenForTuto);
        }

        private static void KillTween(Tween _tween)
        {
            // Null or no longer active tweens are skipped, so a spent handle can be passed without
            // effect.
            if (_tween != null && _tween.IsActive())
            {
                _tween.Kill();
            }
        }
    }
}

/*
 * Draws a line between two NavigationSystemViz nodes and animates an alert-level wave along it.
 * LinkSystems must run first: it stores both ends, registers the link with each system, sets the
 * line geometry and subscribes to both models' tutorial-hidden events. Every Update recolors the
 * line through a MaterialPropertyBlock from the end colors, the player's position and the wave's
 * progress. While a countdown runs, Update hands the wave on to the destination system at a set
 * fraction of progress. When the countdown ends, it applies the propagated level to the end system
 * and raises OnPropagationEnded. Wave ids keep one wave from restarting the same link.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Navigation
{
    public class NavigationSystemLinkViz : MonoBehaviour
    {
        [SerializeField]
        private float lineSize = .1f;

        /// <summary>
        /// The time in seconds the wave takes to cross the link; PercentPropagation is measured
        /// against it.
        /// </summary>
        [SerializeField]
        private float propagationDuration = 0;

        [SerializeField]
        private LineRenderer lineRenderer = null;

        /// <summary>
        /// The alpha of each end of the line when the player is not on that end and no wave is
        /// running.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float unreachableAlpha;


        /// <summary>
        /// The fraction of progress at which the destination system is told to start propagating.
        /// For example, 0.5 with a duration of 2 hands the wave on after 1 second, before this link
        /// finishes.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float propagationPercentBeforeNextPropagation = 0;

        public event UnityAction OnPropagationEnded;

        /// <summary>
        /// The id of the last wave this link accepted. StartPropagating ignores a repeat of it, and
        /// Update passes it downstream so other systems can recognise the same wave.
        /// </summary>
        private int lastPropagationId = 0;

        /// <summary>
        /// The seconds left in the current wave; a negative value means idle, and LinkSystems sets
        /// it to -1. A value of 0 still counts as propagating for one Update, which pushes it below
        /// zero and ends the wave.
        /// </summary>
        [SerializeField]
        private float propagationCountDown;

        public NavigationSystemViz FirstSystem { get; private set; }

        public NavigationSystemViz SecondSystem { get; private set; }

        private MaterialPropertyBlock materialPropertyBlock;

        /// <summary>
        /// Progress from 0 to 1. For example, a duration of 2 with a countdown of 0.5 gives (2 -
        /// 0.5) / 2 = 0.75; a negative countdown clamps to 1.
        /// </summary>
        public float PercentPropagation
        {
            get
            {
                return Mathf.Clamp01((propagationDuration - propagationCountDown) / propagationDuration);
            }
        }

        public bool IsPropagating
        {
            get
            {
                return propagationCountDown >= 0;
            }
        }

        /// <summary>
        /// The end opposite the system that started this wave through StartPropagating.
        /// </summary>
        public NavigationSystemViz PropagationDest
        {
            get
            {
                return propagationSource == FirstSystem ? SecondSystem : FirstSystem;
            }
        }

        /// <summary>
        /// True when the second system's pre-wave level would spread onto the first, so the wave
        /// runs from second to first. The start system, end system and AlertPropagated all follow
        /// from this.
        /// </summary>
        public bool PropagationIsInversed
        {
            get
            {
                return SecondSystem.AlertLevelBreforePropagation.WillPropagateTo(FirstSystem.AlertLevelBreforePropagation);
            }
        }

        public NavigationSystemViz PropagationEndSystem
        {
            get
            {
                return PropagationIsInversed ? FirstSystem : SecondSystem;
            }
        }

        public NavigationSystemViz PropagationStartSystem
        {
            get
            {
                return PropagationIsInversed ? SecondSystem : FirstSystem;
            }
        }

        private bool willPropagate = false;

        public NavigationAlertLevel AlertPropagated
        {
            get
            {
                return PropagationStartSystem.AlertLevelBreforePropagation;
            }
        }

        /// <summary>
        /// While a wave runs, the ends keep the colors captured before the wave, so the old state
        /// stays visible until the front arrives. Otherwise the currently visible levels are used.
        /// </summary>
        public Color ColorPropagationStart
        {
            get
            {
                return IsPropagating ? FirstSystem.AlertLevelBreforePropagation.GetColor() : FirstSystem.VisibleAlertLevel.GetColor();
            }
        }

        public Color ColorBeingPropagated
        {
            get
            {
                return AlertPropagated.GetColor();
            }
        }

        public Color ColorPropagationEnd
        {
            get
            {
                return IsPropagating ? SecondSystem.AlertLevelBreforePropagation.GetColor() : SecondSystem.VisibleAlertLevel.GetColor();
            }
        }

        /// <summary>
        /// True if either end's model is flagged as hidden for the tutorial; a missing end or model
        /// counts as not hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return (FirstSystem != null && FirstSystem.SystemModel != null && FirstSystem.SystemModel.HiddenForTuto) ||
                (SecondSystem != null && SecondSystem.SystemModel != null && SecondSystem.SystemModel.HiddenForTuto);
            }
        }

        private void Awake()
        {
            lineRenderer = GetComponent<LineRenderer>();
            materialPropertyBlock = new MaterialPropertyBlock();
        }

        public void LinkSystems(NavigationSystemViz _from, NavigationSystemViz _to)
        {
            FirstSystem = _from;
            SecondSystem = _to;

            FirstSystem.AddLinkTo(this);
            SecondSystem.AddLinkTo(this);

            lineRenderer.SetPosition(0, FirstSystem.transform.localPosition);
            lineRenderer.SetPosition(1, SecondSystem.transform.localPosition);

            lineRenderer.startWidth = lineSize;
            lineRenderer.endWidth = lineSize;

            // The link starts idle, because any negative countdown means no wave.
            propagationCountDown = -1;

            name = string.Format("Link {0} -> {1}", FirstSystem.name, SecondSystem.name);

            RefreshHiddenFromTuto();

            // These subscriptions are paired with the removals in OnDestroy.
            FirstSystem.SystemModel.OnHiddenForTutoChanged += OnHiddenForTutoChangedCb;
            SecondSystem.SystemModel.OnHiddenForTutoChanged += OnHiddenForTutoChangedCb;
        }

        private bool isDying = false;

        private void OnDestroy()
        {
            // isDying is set before unsubscribing, so a tutorial callback that arrives during
            // teardown takes the assertion branch instead of toggling the object.
            isDying = true;
            FirstSystem.SystemModel.OnHiddenForTutoChanged -= OnHiddenForTutoChangedCb;
            SecondSystem.SystemModel.OnHiddenForTutoChanged -= OnHiddenForTutoChangedCb;
        }

        public void OnHiddenForTutoChangedCb(NavigationSystem _system)
        {
            RefreshHiddenFromTuto();
        }

        public void RefreshHiddenFromTuto()
        {
            // `this != null` uses Unity's overloaded equality, which reports a destroyed component
            // as null.
            if (this != null && !isDying && gameObject != null)
            {
                gameObject.SetActive(!IsHidden);
            }
            else
            {
                Assert.IsFalse(true, "Should not been destroyed when calling RefreshHiddenFromTuto");
            }
        }

        /// <summary>
        /// Works out a target alpha for each end and the line width, eases the current alphas
        /// toward their targets, and writes the start, end and wave colors plus the wave position
        /// _Percent into the property block for the shader.
        /// </summary>
        public void UpdateLinkColors()
        {
            NavigationSystem playerSystem = GameState.PlayerState.CurrentSystem;

            bool firstIsCurrent = playerSystem == FirstSystem.SystemModel;
            bool secondIsCurrent = playerSystem == SecondSystem.SystemModel;

            float alphaStart = unreachableAlpha;
            float alphaEnd = unreachableAlpha;
            float width = lineSize;

            lineRenderer.GetPropertyBlock(materialPropertyBlock);

            Color colorProp1 = ColorPropagationStart;
            Color colorProp2 = ColorPropagationEnd;
            Color colorPropagation = ColorBeingPropagated;

            // currentProp is the wave front's position along the line, from the first system (0)
            // to the second (1). At rest it sits at the start end. An inversed wave runs from 1
            // down to 0; for example, progress 0.25 gives 0.75.
            float currentProp = PropagationIsInversed ? 1 : 0;

            if (IsPropagating)
            {
                if (PropagationIsInversed)
                {
                    currentProp = 1 - PercentPropagation;
                }
                else
                {
                    currentProp = PercentPropagation;
                }
            }

            // Each end in the player's system becomes fully opaque and multiplies the width by
            // 1.5.
            if (firstIsCurrent)
            {
                alphaStart = 1;
                width *= 1.5f;
            }

            if (secondIsCurrent)
            {
                alphaEnd = 1;
                width *= 1.5f;
            }

            lineRenderer.startWidth = width;
            lineRenderer.endWidth = width;

            // A link with a running wave is fully opaque at both ends, whatever the player's
            // position.
            if (IsPropagating)
            {
                alphaStart = 1;
                alphaEnd = 1;
            }

            // MoveTowards by Time.deltaTime changes the alpha by at most 1 per second; for
            // example, going from 0.2 to 1 takes 0.8 s.
            currentStartAlpha = Mathf.MoveTowards(currentStartAlpha, alphaStart, Time.deltaTime);
            currentEndAlpha = Mathf.MoveTowards(currentEndAlpha, alphaEnd, Time.deltaTime);

            colorProp1.a = currentStartAlpha;
            colorProp2.a = currentEndAlpha;
            // The wave color's alpha is interpolated between the two end alphas at the front's
            // position.
            colorPropagation.a = Mathf.Lerp(currentStartAlpha, currentEndAlpha, currentProp);

            materialPropertyBlock.SetColor("_StartColor", colorProp1);
            materialPropertyBlock.SetColor("_PropagatingColor", colorPropagation);
            materialPropertyBlock.SetColor("_EndColor", colorProp2);
            materialPropertyBlock.SetFloat("_Percent", currentProp);

            lineRenderer.SetPropertyBlock(materialPropertyBlock);
        }

        public bool ShouldDrawPlainLine()
        {
            NavigationSystem playerSystem = GameState.PlayerState.CurrentSystem;

            bool firstIsCurrent = playerSystem == FirstSystem.SystemModel;
            bool secondIsCurrent = playerSystem == SecondSystem.SystemModel;

            return firstIsCurrent || secondIsCurrent || IsPropagating;
        }

        /// <summary>
        /// Not inversed: A's captured level must propagate to B, and A's model must also pass
        /// ShouldSpreadTo with B's model. Inversed: the same checks apply with A and B swapped. The
        /// model check runs only when the level check passes.
        /// </summary>
        public static bool WillPropagateBetween(NavigationSystemViz _systemVizA, NavigationSystemViz _systemVizB, bool _inversedPropagation)
        {
            bool willPropagate = false;
            NavigationSystemViz systemVizPropagatingFrom;
            NavigationSystemViz systemVizPropagatingTo;

            if (_inversedPropagation)
            {
                willPropagate = _systemVizB.AlertLevelBreforePropagation.WillPropagateTo(_systemVizA.AlertLevelBreforePropagation);
                systemVizPropagatingFrom = _systemVizA;
                systemVizPropagatingTo = _systemVizB;
            }
            else
            {
                willPropagate = _systemVizA.AlertLevelBreforePropagation.WillPropagateTo(_systemVizB.AlertLevelBreforePropagation);
                systemVizPropagatingFrom = _systemVizB;
                systemVizPropagatingTo = _systemVizA;
            }

            if (willPropagate)
            {
                willPropagate = willPropagate && systemVizPropagatingTo.SystemModel.ShouldSpreadTo(systemVizPropagatingFrom.SystemModel);
            }

            return willPropagate;
        }

        /// <summary>
        /// The same level test as above, but on the models' current AlertLevel. Instead of
        /// ShouldSpreadTo, it blocks the spread when systemVizPropagatingFrom is in the player's
        /// row one column to the right and has a larger MapGridX than systemVizPropagatingTo. For
        /// example, with the player at (3,2), from at (4,2) and to at (3,1), the spread is blocked.
        /// </summary>
        public static bool WillPropagateBetween(NavigationSystem _systemVizA, NavigationSystem _systemVizB, bool _inversedPropagation)
        {
            bool willPropagate = false;
            NavigationSystem systemVizPropagatingFrom;
            NavigationSystem systemVizPropagatingTo;

            if (_inversedPropagation)
            {
                willPropagate = _systemVizB.AlertLevel.WillPropagateTo(_systemVizA.AlertLevel);
                systemVizPropagatingFrom = _systemVizA;
                systemVizPropagatingTo = _systemVizB;
            }
            else
            {
                willPropagate = _systemVizA.AlertLevel.WillPropagateTo(_systemVizB.AlertLevel);
                systemVizPropagatingFrom = _systemVizB;
                systemVizPropagatingTo = _systemVizA;
            }

            if (willPropagate)
            {
                NavigationSystem playerSystem = GameState.PlayerState.CurrentSystem;

                bool playerSystemIsTheFirst = playerSystem.MapGridY == systemVizPropagatingFrom.MapGridY && systemVizPropagatingFrom.MapGridX == playerSystem.MapGridX + 1;
                bool propagatesBackward = systemVizPropagatingFrom.MapGridX > systemVizPropagatingTo.MapGridX;

                bool shouldNotPropagate = playerSystemIsTheFirst && propagatesBackward;

                willPropagate = willPropagate && !shouldNotPropagate;
            }

            return willPropagate;
        }

        public bool hideNextPropagation = false;

        private float currentStartAlpha;
        private float currentEndAlpha;
        /// <summary>
        /// The system that started the current wave on this link; PropagationDest is the other end.
        /// </summary>
        private NavigationSystemViz propagationSource;

        /// <summary>
        /// Ignores a repeated wave id and any hidden link. The default id of -1 differs from the
        /// initial 0, so the first call is accepted. If the levels will spread, the countdown is
        /// the full duration. Otherwise it is 0, so the next Update still hands the wave on and
        /// fires OnPropagationEnded without changing any level.
        /// </summary>
        public void StartPropagating(NavigationSystemViz _propagationOrigin, int _propagationId = -1)
        {
            if (_propagationId != lastPropagationId && !IsHidden)
            {
                propagationSource = _propagationOrigin;
                lastPropagationId = _propagationId;

                willPropagate = WillPropagateBetween(FirstSystem, SecondSystem, PropagationIsInversed);

                if (willPropagate)
                {
                    propagationCountDown = propagationDuration;
                }
                else
                {
                    propagationCountDown = 0;
                }
            }
        }

        public void SetGraphPropagationInProgress(bool _propagationInProgress)
        {
            FirstSystem.SetGraphPropagationInProgress(_propagationInProgress);
            SecondSystem.SetGraphPropagationInProgress(_propagationInProgress);
        }

        /// <summary>
        /// The level is applied only for a wave that really spreads, and willPropagate is then
        /// cleared so a later end cannot apply it again. The event fires in both cases.
        /// </summary>
        private void TriggerPropagationEnd()
        {
            if (willPropagate)
            {
                PropagationEndSystem.RefreshSystemVisibleAlertLevel(AlertPropagated, true);
                willPropagate = false;
            }

            if (OnPropagationEnded != null)
            {
                OnPropagationEnded();
            }
        }

        public void Update()
        {
            if (GameState.HasPlayerState)
            {
                UpdateLinkColors();
            }

            // The countdown is decreased before both checks, so a link started at 0 hands the wave
            // on and ends in the same frame.
            if (IsPropagating)
            {
                propagationCountDown -= Time.deltaTime;

                // A destination that reports it has already propagated this wave id is not started
                // again from this link.
                if (PercentPropagation >= propagationPercentBeforeNextPropagation && !PropagationDest.HasAlreadyPropagated(lastPropagationId))
                {
                    PropagationDest.StartPropagating(lastPropagationId);
                }

                if (!IsPropagating)
                {
                    TriggerPropagationEnd();
                }
            }
        }
    }
}

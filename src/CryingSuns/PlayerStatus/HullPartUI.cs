/*
 * Drives one hull health bar in the UI with DOTween. Life updates set two fill cursors and recolor
 * the bar by life tier, and selecting, deselecting or breaking animates the bar's width between a
 * compact and an expanded size. The shared animation state is three sequences (resize, color,
 * fill) and a list of delayed calls, and each action first kills the sequence it replaces. Color
 * is one value, currentColor, which is tweened and pushed to every graphic by ApplyColors. Init
 * must run before use, and UpdateLayout runs after each state change to rebuild the parent layout
 * and choose which life label shows.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CryingSuns.Tools;
using CryingSuns.UITools;
using CryingSuns.Tutorial;

namespace CryingSuns.PlayerStatus
{
    public class HullPartUI : MonoBehaviour
    {
        /// <summary>
        /// Sizes are RectTransform size deltas: compact bars are 48 by 24, and selected bars widen
        /// to 218 with a 188-wide gauge background.
        /// </summary>
        private const int NORMAL_SIZE = 48;
        private const int NORMAL_HEIGHT = 24;
        private const int NORMAL_MARGIN = 4;
        private const int SELECTED_MARGIN = 30;
        private const int SELECTED_SIZE = 218;
        private const int SELECTED_GAUGE_SIZE = 188;
        /// <summary>
        /// Life fraction thresholds for the tier color: above 0.66 gives the team color, above 0.33
        /// the warning color, above 0 the danger color, and 0 or less the broken color.
        /// </summary>
        public const float FIRST_TIER = 0.33f;
        private const float SECOND_TIER = 0.66f;

        [SerializeField] private Image gaugeBackground;
        [SerializeField] private Image gaugeBackgroundBorder;
        [SerializeField] private Image gaugeCursor;
        [SerializeField] private Image gaugeCursorDelay;
        [SerializeField] private Image gaugeCursorBorder;
        [SerializeField] private Image armoredBorder;

        [SerializeField] private TMP_Text lifeTextMinimized;
        [SerializeField] private TMP_Text lifeText;
        [SerializeField] private TMP_Text maxLifeText;
        [SerializeField] private Color currentColor;
        [SerializeField] private Color brokenColor;
        [SerializeField] private Color hurtColor;
        [SerializeField] private Color repairColor;
        [SerializeField] private Color dangerColor;
        [SerializeField] private Color warningColor;
        [SerializeField] private DisplayOnHover appearingText;

        public enum HullState
        {
            neutral,
            minimized,
            selected,
            broken
        }

        private HullState state;
        private Sequence resizingTweenSequence;
        private Sequence coloringTweenSequence;
        private Sequence fillingTweenSequence;
        /// <summary>
        /// Delayed calls that start the lagging fill of gaugeCursorDelay after damage, kept so
        /// Reset, RepairDamages and OnDestroy can kill them.
        /// </summary>
        private List<Tween> delayedTweens = new List<Tween>();

        private float lifePercent = 1f;
        private float previousLifePercent = 0;
        private Team team;

        /// <summary>
        /// Holds the result of the last DefaultColor read. The getter overwrites it on every read,
        /// so a value given to the setter lasts only until the next get.
        /// </summary>
        private Color defaultColor = new Color32(0, 255, 255, 255);

        public bool Initialized
        {
            get; private set;
        }

        public HullState State
        {
            get { return state; }
        }

        /// <summary>
        /// Picks the bar color from lifePercent, so it must be read after lifePercent is updated.
        /// Example: 30 of 100 points gives 0.3, which is not above FIRST_TIER but is above 0, so
        /// the result is dangerColor.
        /// </summary>
        public Color DefaultColor
        {
            get
            {
                if (lifePercent > SECOND_TIER)
                {
                    if (team == Team.player)
                    {
                       defaultColor = GameConfig.Configuration.ColorsConfiguration.PlayerHullBarColor;
                    }
                    else
                    {
                       defaultColor = GameConfig.Configuration.ColorsConfiguration.EnemyHullBarColor;
                    }
                }
                else if (lifePercent > FIRST_TIER)
                {
                    defaultColor = warningColor;
                }
                else if (lifePercent <= 0)
                {
                    defaultColor = brokenColor;
                }
                else
                {
                    defaultColor = dangerColor;
                }
                return defaultColor;
            }
            set
            {
                defaultColor = value;
            }
        }


        /// <summary>
        /// Kills pending delayed fills without running them and replaces all three sequences with
        /// empty ones. Fill amounts, colors and state are left unchanged.
        /// </summary>
        public void Reset()
        {
            Initialized = false;
            CleanDelayedTween();
            ResetTweenSequences();
        }

        public void Init(Team _team, bool _isArmored = false)
        {
            Reset();
            Initialized = true;
            team = _team;
            DisplayArmoredFeedback(_isArmored);
            // lifePercent is set to 1 before DefaultColor is read, so the bar starts in the
            // full-health team color. previousLifePercent at 1 makes the first update below full
            // count as damage.
            previousLifePercent = 1;
            lifePercent = 1;
            currentColor = DefaultColor;
            SetNeutral();
        }

        public void UpdateLifeCursor(float _points, float _maxPoints)
        {
            // The new fraction is compared with the last one to choose the feedback. A drop to a
            // value above 0 plays the damage animation, a rise to a value above 0 plays the repair
            // animation, and an unchanged or zero fraction just sets both cursors. Example:
            // previous 0.5, then 40 of 100 points gives 0.4, so ShowDamageFeedback(0.4) runs.
            lifePercent = _points / _maxPoints;
            if (previousLifePercent > lifePercent && lifePercent > 0)
            {
                ShowDamageFeedback(lifePercent);
            }
            else if (previousLifePercent < lifePercent && lifePercent > 0)
            {
                RepairDamages(lifePercent);
            }
            else
            {
                gaugeCursorDelay.fillAmount = lifePercent;
                gaugeCursor.fillAmount = lifePercent;
            }
            lifeText.text = Mathf.Round(_points).ToString();
            lifeTextMinimized.text = Mathf.Round(_points).ToString();
            maxLifeText.text = Mathf.Round(_maxPoints).ToString();
            // Stored after the branch so the next call compares against this update.
            previousLifePercent = lifePercent;
            UpdateLayout();
        }

        public void SetFireState()
        {
            // Recolors only the front cursor. The next ApplyColors call, from SetDefaultState or a
            // running color tween, replaces this color with the tier color.
            gaugeCursor.color = GameConfig.Configuration.ColorsConfiguration.OnFireHullBarColor;
        }
        
        public void SetDefaultState()
        {
            currentColor = DefaultColor;
            ApplyColors();
            UpdateLayout();
        }

        public void Deactivate()
        {
            // Clears Initialized before hiding, so the flag stays false until Init runs again.
            Initialized = false;
            this.gameObject.SetActive(false);
         }

        public void Activate()
        {
            this.gameObject.SetActive(true);
         }

        public void DisplayArmoredFeedback(bool _isArmored)
        {
            armoredBorder.gameObject.SetActive(_isArmored);
        }

        void OnDestroy()
        {
            // Kills the tweens and sequences that write to this component's images and fields.
            CleanDelayedTween();
            CleanResizeSequence();
            CleanColorSequence();
            CleanFillSequence();
        }

        [ContextMenu("Take Damage")]
        public void Take50PercentDamage()
        {
            ShowDamageFeedback(0.5f);
        }

        public void RepairDamages(float _percent)
        {
            CleanColorSequence();
            coloringTweenSequence = DOTween.Sequence();
            coloringTweenSequence.SetUpdate(true);
            // The repair color runs over the first 0.15 s, then the tier color from 0.25 s to 0.5
            // s. Both cursors jump to the new fraction at once, unlike damage, where the delay
            // cursor lags behind.
            AddBarColorChangeToSequence(repairColor, 0, 0.15f);
            gaugeCursor.fillAmount = _percent;
            gaugeCursorDelay.fillAmount = _percent;
            AddBarColorChangeToSequence(DefaultColor, 0.25f, 0.25f);
            // Kills, with completion, any delayed fill still waiting from an earlier hit and the
            // running fill sequence.
            CleanDelayedTween(true);
            CleanFillSequence();
        }

        public void ShowDamageFeedback(float _percentAfterDamages)
        {
            CleanColorSequence();
            coloringTweenSequence = DOTween.Sequence();
            coloringTweenSequence.SetUpdate(true);
            AddBarColorChangeToSequence(hurtColor, 0, 0.15f);
            // The front cursor drops at once while gaugeCursorDelay stays at the old level,
            // showing the part of the bar that was lost.
            gaugeCursor.fillAmount = _percentAfterDamages;
            AddBarColorChangeToSequence(DefaultColor, 0.0f, 0.5f);

            // After 1 s of unscaled time, the delay cursor slides down to the new fraction over
            // 0.5 s. A later hit replaces the running fill sequence.
            delayedTweens.Add(DOVirtual.DelayedCall(1f, delegate ()
            {
                CleanFillSequence();
                fillingTweenSequence = DOTween.Sequence();
                fillingTweenSequence.Insert(0, DOTween.To(() => gaugeCursorDelay.fillAmount, x => gaugeCursorDelay.fillAmount = x, _percentAfterDamages,
                    0.5f));
            }, true));
        }

        [ContextMenu("Select Bar")]
        public void TrySelect()
        {
            // In a fight the bar expands only if it is not already selected. Outside a fight it is
            // always reset to the tier color and shrunk, whatever its state.
            if (state != HullState.selected || GameState.MainScene != SceneName.Fight)
            {
                if (GameState.MainScene == SceneName.Fight)
                {
                    AddBarMaximizeToSequence();
                }
                else
                {
                    lifeTextMinimized.GetComponent<UIGroupManager>().InstantShow();
                    SetDefaultState();
                    AddBarMinimizeToSequence();
                }
            }
            UpdateLayout();
        }

        public void AddBarMaximizeToSequence()
        {
            state = HullState.selected;
            CleanResizeSequence();
            resizingTweenSequence = DOTween.Sequence();
            resizingTweenSequence.SetUpdate(true);
            // Widens the bar to SELECTED_SIZE over 0.25 s and rebuilds the parent layout every
            // frame so sibling bars move with it. Meanwhile the gauge background grows from its
            // current width to SELECTED_GAUGE_SIZE, anchored to the left edge.
            resizingTweenSequence.Insert(0,
                (transform as RectTransform).DOSizeDelta(new Vector2(SELECTED_SIZE, NORMAL_HEIGHT), 0.25f)
                     .OnUpdate(delegate ()
                     {
                         LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
                     }));
            resizingTweenSequence.Insert(0,
                DOTween.To(delegate (float x)
                {
                    ((gaugeBackground.transform) as RectTransform)
                             .SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, x);
                },
                   ((gaugeBackground.transform) as RectTransform).sizeDelta.x, SELECTED_GAUGE_SIZE, 0.25f));

            // Completes any running color tween and leaves an empty color sequence in its place.
            CleanColorSequence();
            coloringTweenSequence = DOTween.Sequence();
            coloringTweenSequence.SetUpdate(true);
            // Expanded bars show current and max life and hide the compact label.
            lifeTextMinimized.gameObject.SetActive(false);
            lifeText.gameObject.SetActive(true);
            maxLifeText.gameObject.SetActive(true);
        }

        [ContextMenu("Deselect Bar")]
        public void TryDeselect()
        {
            // Broken and neutral bars are shrunk too. In a fight the hover text is re-enabled;
            // outside a fight the color first returns to the tier color.
            if (state != HullState.minimized)
            {
                if (GameState.MainScene != SceneName.Fight)
                {
                    SetDefaultState();
                }
                else
                {
                    appearingText.enabled = true;
                }
                AddBarMinimizeToSequence();
            }
            UpdateLayout();
        }

        private void AddBarMinimizeToSequence()
        {
            // Sets the state to minimized; TryBreak overwrites this afterwards.
            state = HullState.minimized;
            CleanResizeSequence();
            resizingTweenSequence = DOTween.Sequence();
            resizingTweenSequence.SetUpdate(true);
            resizingTweenSequence.Insert(0,
                (transform as RectTransform).DOSizeDelta(new Vector2(NORMAL_SIZE, NORMAL_HEIGHT), 0.25f)
                     .OnUpdate(delegate ()
                     {
                         LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
                     }));
            resizingTweenSequence.Insert(0,
                DOTween.To(delegate (float x)
                {
                    ((gaugeBackground.transform) as RectTransform)
                             .SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, x);
                },
                   ((gaugeBackground.transform) as RectTransform).sizeDelta.x, NORMAL_SIZE, 0.25f));

            CleanColorSequence();
            coloringTweenSequence = DOTween.Sequence();
            coloringTweenSequence.SetUpdate(true);
            lifeTextMinimized.gameObject.SetActive(true);
            lifeText.gameObject.SetActive(false);
            maxLifeText.gameObject.SetActive(false);
        }

        public void SetNeutral()
        {
            // Sets the compact size instantly, with no tween, and applies currentColor as it
            // stands.
            state = HullState.neutral;
            (transform as RectTransform).sizeDelta = new Vector2(NORMAL_SIZE, NORMAL_HEIGHT);
            lifeTextMinimized.gameObject.SetActive(true);
            lifeText.gameObject.SetActive(false);
            maxLifeText.gameObject.SetActive(false);
            ApplyColors();
            UpdateLayout();
        }

        [ContextMenu("Break Bar")]
        public void TryBreak()
        {
            if (state != HullState.broken)
            {
                CleanColorSequence();
                coloringTweenSequence = DOTween.Sequence();
                coloringTweenSequence.SetUpdate(true);
                AddBarColorChangeToSequence(brokenColor, 0, 0.15f);
                AddBarMinimizeToSequence();
                // Must come after AddBarMinimizeToSequence, which sets the state to minimized. A
                // broken bar then ignores later TryBreak calls.
                state = HullState.broken;
            }
            UpdateLayout();
        }

        /// <summary>
        /// Adds a tween of currentColor to the current coloringTweenSequence at _delay seconds, so
        /// callers must create that sequence first. Each frame and at the end, the graphics are
        /// recolored and the layout is rebuilt.
        /// </summary>
        void AddBarColorChangeToSequence(Color _color, float _delay = 0, float _duration = 0.15f)
        {
            coloringTweenSequence
                    .Insert(_delay,
                        DOTween.To(() => currentColor,
                        x => currentColor = x, _color, _duration)
                    .OnUpdate(delegate ()
                    {
                        UpdateLayout();
                        ApplyColors();
                    })
                    .OnComplete(delegate ()
                    {
                        ApplyColors();
                        UpdateLayout();
                    }));
        }

        /// <summary>
        /// Every graphic of the bar is derived from currentColor, so tweening that one value
        /// recolors the whole bar. The background uses it at 0.25 alpha.
        /// </summary>
        private void ApplyColors()
        {
            maxLifeText.color = currentColor.EDarken(0, 75);
            gaugeCursor.color = currentColor.EDarken(0.25f, 1);
            gaugeCursorBorder.color = currentColor.EDarken(0.75f, 0.75f);
            gaugeBackground.color = currentColor.EWithAlpha(0.25f);
            gaugeBackgroundBorder.color = currentColor;
        }

        public void UpdateLayout()
        {
            // Outside a fight the compact label always shows and the hover text is off. In a fight
            // a minimized bar hides the label and turns on the hover text, and a selected bar
            // hides both. Neutral or broken bars in a fight keep their current label settings.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            if (GameState.MainScene != SceneName.Fight)
            {
                lifeTextMinimized.GetComponent<UIGroupManager>().InstantShow();
                appearingText.enabled = false;
            }
            else if (state == HullState.minimized)
            {
                lifeTextMinimized.GetComponent<UIGroupManager>().InstantHide();
                appearingText.enabled = true;
            }
            else if (state == HullState.selected)
            {
                lifeTextMinimized.GetComponent<UIGroupManager>().InstantHide();
                appearingText.enabled = false;
            }
        }

        private void ResetTweenSequences()
        {
            // All three new sequences run on unscaled time, so they still animate when
            // Time.timeScale is 0.
            CleanResizeSequence();
            resizingTweenSequence = DOTween.Sequence();
            resizingTweenSequence.SetUpdate(true);
            CleanColorSequence();
            coloringTweenSequence = DOTween.Sequence();
            coloringTweenSequence.SetUpdate(true);
            CleanFillSequence();
            fillingTweenSequence = DOTween.Sequence();
            fillingTweenSequence.SetUpdate(true);
        }

        /// <summary>
        /// With _complete true, the sequence jumps to its end values before it is killed. The field
        /// is set to null either way, so later calls start with no sequence.
        /// </summary>
        private void CleanResizeSequence(bool _complete = true)
        {
            if (resizingTweenSequence != null && resizingTweenSequence.IsActive())
            {
                resizingTweenSequence.Kill(_complete);
            }
            resizingTweenSequence = null;
        }
        private void CleanColorSequence(bool _complete = true)
        {
            if (coloringTweenSequence != null && coloringTweenSequence.IsActive())
            {
                coloringTweenSequence.Kill(_complete);
            }
            coloringTweenSequence = null;
        }
        private void CleanFillSequence(bool _complete = true)
        {
            if (fillingTweenSequence != null && fillingTweenSequence.IsActive())
            {
                fillingTweenSequence.Kill(_complete);
            }
            fillingTweenSequence = null;
        }
        /// <summary>
        /// With the default _finish false, pending calls are killed without running. The list is
        /// then emptied so the same tweens are not killed again.
        /// </summary>
        private void CleanDelayedTween(bool _finish = false)
        {
            if (delayedTweens != null && delayedTweens.Count > 0)
            {
                foreach (Tween tween in delayedTweens)
                {
                    if (tween != null)
                    {
                        tween.Kill(_finish);
                    }
                }
                delayedTweens.Clear();
            }
        }
    }
}

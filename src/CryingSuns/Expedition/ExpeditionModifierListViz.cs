/*
 * Shows the result of an expedition scan by filling artefact and predicament text slots with the
 * names of the attached expedition's modifiers, and builds a DOTween sequence that animates their
 * reveal. _Reset hides every element and zeroes the per-type counters. _Refresh then sorts each
 * modifier key into artefact or predicament slots and counts them. BuildDisplayingSequence reads
 * those counts to decide how many slots to fade in, or whether to show the empty-zone text
 * instead. Timing comes from oneModifierApearingDuration and fakeLoading; the two sub-sequences
 * either overlap with sound or play one after the other silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
    /// <summary>
    /// View attached to an ExpeditionModel that lists its artefact and predicament modifiers and
    /// the retreat chances, and builds the animated reveal of that scan result.
    /// </summary>
    public class ExpeditionModifierListViz : AbstractAttachable<ExpeditionModel>
    {
        [SerializeField]
        private TMP_Text                scanResultTitleText;
        [SerializeField]
        private Image                   scanResultTitleProgress;
        [SerializeField]
        private GaugeFiller             artefactGauge;
        [SerializeField]
        private CanvasGroup             artefactModifierZone;
        [SerializeField]
        private List<TMP_Text>          artefactModifierTexts;
        [SerializeField]
        private TMP_Text                artefactTitleText;
        [SerializeField]
        private GaugeFiller             predicamentGauge;
        [SerializeField]
        private CanvasGroup             predicamentZone;
        [SerializeField]
        private List<TMP_Text>          predicamentModifierTexts;
        [SerializeField]
        private TMP_Text                predicamentTitleText;
        [SerializeField]
        private TMP_Text                noArtefactText;
        [SerializeField]
        private TMP_Text                noPredicamentText;
        [SerializeField]
        private TMP_Text                retreatChancesText;
        [SerializeField]
        private CanvasGroup             retreatChancesContainer;
        /// <summary>
        /// Base duration in seconds that every window fade, resize and per-modifier fade is derived
        /// from, as a full value or a fraction of it.
        /// </summary>
        [SerializeField] private float  oneModifierApearingDuration = .15f;
        /// <summary>
        /// Length of the gauge fill in each sub-sequence; BuildDisplayingSequence overwrites it
        /// with 0.5 or 1 before building them, so the serialized value is never used by these
        /// sequences.
        /// </summary>
        [SerializeField] private float  fakeLoading = 1.5f;

        /// <summary>
        /// Number of modifiers of each type found by _Refresh, including any beyond the available
        /// text slots; zeroed only in _Reset and read by the sequence builders.
        /// </summary>
        private int artefactModifierCount = 0;
        private int predicamentModifierCount = 0;

        protected override void _Init()
        {

        }

        /// <summary>
        /// Writes the retreat chances text and assigns each modifier's localized name to the next
        /// free slot of its type, counting as it goes; does nothing while no model is attached.
        /// </summary>
        protected override void _Refresh()
        {
            if (attachedObject != null)
            {
                // The current level of the improved-retreat upgrade is shown as-is in the NUMBER
                // placeholder of the chances string.
                int retreatRate = GameState.PlayerState.Battleship.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.ExpeditionImprovedRetreat);
                retreatChancesText.text = i18n.t("cs.expedition.grounddistresssignal.chances", "NUMBER", retreatRate.ToString() );

                foreach (string modifierKey in attachedObject.ModifierKeys)
                {
                    TMP_Text text = null;
                    ExpeditionModifierDefinition def =
                        GameConfig.GetDefinition<ExpeditionModifierDefinition>(
                            DatabaseType.ExpeditionModifiers, modifierKey);

                    switch (def.ExpeditionModifierType)
                    {
                        case ExpeditionModifierType.Artefact:
                            // The counter is incremented even when no slot is left, so the
                            // overflow can be reported after the loop; that modifier's name is
                            // simply not displayed.
                            if (artefactModifierCount < artefactModifierTexts.Count)
                            {
                                text = artefactModifierTexts[artefactModifierCount];
                            }

                            artefactModifierCount++;
                            break;
                        case ExpeditionModifierType.Predicament:
                            if (predicamentModifierCount < predicamentModifierTexts.Count)
                            {
                                text = predicamentModifierTexts[predicamentModifierCount];
                            }

                            predicamentModifierCount++;
                            break;
                        case ExpeditionModifierType.Field:
                            // Field modifiers and unknown types take no slot and are not counted,
                            // so they never appear in the reveal sequence.
                            Assert.IsTrue(false, "Field modifier doesn't exist anymore!");
                            break;
                        default:
                            Assert.IsTrue(false, "Unknown expedition modifier type " + def.ExpeditionModifierType);
                            break;
                    }

                    // text stays null when the type has no slot left or is not artefact or
                    // predicament; Unity's object-to-bool conversion skips it then.
                    if (text)
                    {
                        text.text = def.I18nName;
                    }
                }

                // Example: five predicament keys with four slots give a count of 5, the first four
                // names shown and this assertion failing with "5 only 4 allowed".
                if (predicamentModifierCount > predicamentModifierTexts.Count)
                {
                    Assert.IsTrue(
                        false,
                        "Too many predicament : " + predicamentModifierCount + " only " + predicamentModifierTexts.Count + " allowed!"
                    );
                }

                if (artefactModifierCount > artefactModifierTexts.Count)
                {
                    Assert.IsTrue(
                        false,
                        "Too many artefact : " + artefactModifierCount + " only " + artefactModifierTexts.Count + " allowed!"
                    );
                }
            }
        }

        /// <summary>
        /// Returns a fade from 0 to 1 over oneModifierApearingDuration on the CanvasGroup of either
        /// the item or its parent, activating that object first so the fade is visible.
        /// </summary>
        private Tween Show(MonoBehaviour _item, bool _applyOnParent)
        {
            CanvasGroup toFade;

            if (_applyOnParent)
            {
                // Modifier slots carry their CanvasGroup on the parent, the same object _Reset
                // deactivates, while the empty-zone texts carry it on themselves.
                toFade = _item.transform.parent.GetComponent<CanvasGroup>();
            }
            else
            {
                toFade = _item.GetComponent<CanvasGroup>();
            }

            toFade.gameObject.SetActive(true);
            toFade.alpha = 0f;
            return toFade.DOFade(1f, oneModifierApearingDuration);
        }

        /// <summary>
        /// Builds the full reveal: title scramble, artefact and predicament sub-sequences, a
        /// retreat chances flash and a progress bar filled over the whole run; _Refresh must
        /// already have set the counts this reads.
        /// </summary>
        public Sequence BuildDisplayingSequence()
        {
            // Init and reset
            predicamentZone.alpha = 0f;
            artefactModifierZone.alpha = 0f;

            retreatChancesContainer.alpha = 0f;
            scanResultTitleProgress.fillAmount = 0f;

            Sequence s = DOTween.Sequence();
            scanResultTitleText.gameObject.SetActive(true);

            string         expeditionScanResultDataString = i18n.t("expedition.mission.title");

            scanResultTitleText.text = "";

            // After the first expedition, or in confined mode, the reveal is shortened and
            // overlapped with sound; otherwise it plays slower, in order and silent.
            if (GameState.CurrentSaveState.hasDoneFirstExpedition || RootScene.GameInConfinedMode)
            {
                // Set before the sub-sequences are built because they pass fakeLoading as a tween
                // duration at build time; later changes would not affect them.
                fakeLoading = 0.5f;
                // Inserting at fixed times overlaps the two sub-sequences, with the predicament
                // one starting 0.25 seconds after the artefact one.
                s.Insert(.25f, BuildDisplayingArtefactSequence(_withSound: true));
                s.Insert(0.5f, BuildDisplayingPredicamentSequence(_withSound: true));
            }
            else
            {
                fakeLoading = 1f;
                s.Append(BuildDisplayingArtefactSequence(_withSound: false));
                s.Append(BuildDisplayingPredicamentSequence(_withSound: false));
            }

            // Scrambles the emptied title text into the localized mission title during the first
            // quarter second.
            s.Insert(
                0.0f,
                DOTween.To(
                    () => scanResultTitleText.text,
                    (x) => scanResultTitleText.text = x,
                    expeditionScanResultDataString,
                    .25f
                ).SetOptions(true, ScrambleMode.All)
            );

            // Measured, including loops, before the retreat flash and progress bar are added, so
            // the bar fill spans exactly the content built so far.
            float totalDuration = s.Duration(true);
            
            // Two loops of a 0.0375 second fade (with the default 0.15) replay the 0-to-1 fade
            // twice, giving a short flicker at the midpoint.
            s.Insert(
                totalDuration * .5f,
                retreatChancesContainer.DOFade(1f, oneModifierApearingDuration * 0.25f)
                    .SetLoops(2)
            );
            
            s.Insert(
                0.0f,
                DOTween.To(
                    () => scanResultTitleProgress.fillAmount,
                    (x) => scanResultTitleProgress.fillAmount = x,
                    1f,
                    (totalDuration)
                )
            );

            
            return s;
            
        }
        
        /// <summary>
        /// Opens the artefact window, runs a gauge and title scramble in parallel, then fades in
        /// one slot per counted artefact. With the default 0.15 and fakeLoading 1: the window fade
        /// takes 0.075, the resize 0.1125, so both the gauge and the 0.5 second scramble start at
        /// 0.1875; the gauge ends at 1.1875, where the closing callback runs, and each shown
        /// modifier adds 0.15.
        /// </summary>
        private Sequence BuildDisplayingArtefactSequence(bool _withSound = true)
        {
            Sequence s = DOTween.Sequence();

            // The zone starts collapsed to 42 wide so the resize below can widen it to 175.
            artefactModifierZone.GetComponent<RectTransform>().sizeDelta = new Vector2(42, 200);
            // The title's current text is kept as the scramble target and the label is cleared so
            // the scramble reveals it from nothing.
            string         artefactTitleString = artefactTitleText.text;
            artefactTitleText.text = "";
            
            s.AppendCallback(() =>
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_ScanResult_Window_Open);
            });
            s.Append(
                artefactModifierZone.DOFade(1f, oneModifierApearingDuration * 0.25f)
                    .SetLoops(2)
            );
            s.Append(
                artefactModifierZone.GetComponent<RectTransform>().DOSizeDelta(new Vector2(175, 200), oneModifierApearingDuration * .75f,false)
            );
            s.AppendCallback( () =>
            {
                if (_withSound)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionSkillMatchingStartComputing);
                }

                artefactGauge.gameObject.SetActive(true);
            });

            // Start time of the gauge, right after the window has opened, so it runs alongside the
            // title scramble appended next.
            float duration = s.Duration();

            s.Append(
                DOTween.To(
                    () => artefactTitleText.text,
                    (x) => artefactTitleText.text = x,
                    artefactTitleString,
                    .5f
                ).SetOptions(true, ScrambleMode.All)
            );

            // Drives the gauge from 0 to 1 through SetPercent over fakeLoading seconds.
            s.Insert(
                duration,
                DOTween.To(
                    () => 0,
                    artefactGauge.SetPercent,
                    1,
                    fakeLoading
                )
            );
            
            
            // Appended after the longest of the scramble and gauge, so the gauge is hidden only
            // once it has filled.
            s.AppendCallback( () => {
                if (_withSound)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Skill_Compute_Stop);
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_ScanResult_Subscan_Completed);
                }
                artefactGauge.gameObject.SetActive(false);
            }); 
            
            

            // Only min(count, slot count) slots are shown; for example three artefacts with two
            // slots fade in two, one after the other.
            if (artefactModifierCount > 0)
            {
                for (int i = 0; i < artefactModifierTexts.Count; i++)
                {
                    if (i < artefactModifierCount)
                    {   
                        s.Append(Show(artefactModifierTexts[i], true));
                    }
                }
            }
            else
            {
                // With no artefact, the placeholder text fades in and the whole zone is then
                // dimmed to half opacity.
                s.Append(Show(noArtefactText, false));
                s.Append(artefactModifierZone.DOFade(0.5f, oneModifierApearingDuration));
            }

            return s;
            
        }

        /// <summary>
        /// Same steps and timing as the artefact sequence, applied to the predicament zone, gauge,
        /// title and slots.
        /// </summary>
        private Sequence BuildDisplayingPredicamentSequence(bool _withSound = true)
        {
            Sequence s = DOTween.Sequence();
            
            predicamentZone.GetComponent<RectTransform>().sizeDelta = new Vector2(42, 200);
            string         predicamentTitleString = predicamentTitleText.text;
            predicamentTitleText.text = "";
            
            s.AppendCallback(() =>
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_ScanResult_Window_Open);
            });
            s.Append(
                predicamentZone.DOFade(1f, oneModifierApearingDuration * 0.25f)
                    .SetLoops(2)
            );
            
            s.Append(
                predicamentZone.GetComponent<RectTransform>().DOSizeDelta(new Vector2(175, 200), oneModifierApearingDuration * 0.75f,false)
            );
            s.AppendCallback( () =>
            {
                if (_withSound)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionSkillMatchingStartComputing);
                }

                predicamentGauge.gameObject.SetActive(true);
            });
            
            float duration = s.Duration();

            s.Append(
                DOTween.To(
                    () => predicamentTitleText.text,
                    (x) => predicamentTitleText.text = x,
                    predicamentTitleString,
                    .5f
                ).SetOptions(true, ScrambleMode.All)
            );
            
            s.Insert(
                duration,
                DOTween.To(
                    () => 0,
                    predicamentGauge.SetPercent,
                    1,
                    fakeLoading
                )
            );
            
            s.AppendCallback( () => {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Skill_Compute_Stop);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_ScanResult_Subscan_Completed);
                predicamentGauge.gameObject.SetActive(false);
            }); 
           
            
            // Slots fade in one at a time up to the counted number, capped by the slot count.
            if (predicamentModifierCount > 0)
            {
                for (int i = 0; i < predicamentModifierTexts.Count; i++)
                {
                    if (i < predicamentModifierCount)
                    {
                        s.Append(Show(predicamentModifierTexts[i], true));
                    }
                }
            }
            else
            {
                s.Append(Show(noPredicamentText, false));
                s.Append(predicamentZone.DOFade(0.5f, oneModifierApearingDuration));
            }
            return s;
            
            
        }

        /// <summary>
        /// Returns the view to its hidden starting state so a following _Refresh and
        /// BuildDisplayingSequence start from zero counts and invisible slots.
        /// </summary>
        protected override void _Reset()
        {
            scanResultTitleText.gameObject.SetActive(false);
            artefactGauge.gameObject.SetActive(false);
            predicamentGauge.gameObject.SetActive(false);

            predicamentZone.alpha = 0f;
            artefactModifierZone.alpha = 0f;
            scanResultTitleProgress.fillAmount = 0f;
            retreatChancesContainer.alpha = 0f;
            
            // The counters are cleared only here, so _Refresh adds to them until the next reset.
            artefactModifierCount =  0;
            predicamentModifierCount = 0;

            foreach (TMP_Text text in artefactModifierTexts)
            {
                // Deactivates the parent holding each slot's CanvasGroup, which Show reactivates
                // when that slot is revealed.
                text.transform.parent.gameObject.SetActive(false);
            }

            foreach (TMP_Text text in predicamentModifierTexts)
            {
                text.transform.parent.gameObject.SetActive(false);
            }

            noArtefactText.gameObject.SetActive(false);
            noPredicamentText.gameObject.SetActive(false);
        }
    }
}

/*
 * Shows one indicator per battleship officer for an expedition model, a scan animation that ends
 * in officer selection, and an indicator for whichever command-center officer is hovered. _Init
 * binds the officer indicators to the model, hides everything and subscribes to the command
 * center's hover and select events; _Reset removes those subscriptions. BuildSimulationSequence
 * returns a DOTween sequence that fades the indicators in one after another while a gauge fills.
 * It then fades the gauge out, shows the selection indicator, makes the indicators selectable and
 * starts tutorials.
 */
using System;
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tutorial;
using CryingSuns.UITools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Expedition {
    public class ExpeditionSimulationViz : AbstractAttachable<ExpeditionModel> {
        [SerializeField] private ExpeditionIndicatorOfficerUI hoveredOfficerIndicatorUI;
        [SerializeField] private List<ExpeditionIndicatorOfficerUI> indicatorOfficerUIs;
        [SerializeField] private GaugeFiller gaugeFiller;
        [SerializeField] private CanvasGroup officerSelectionIndicator;

        //---- DISPLAY HOOKS ----

        protected override void _Init() {

            CommandCenterController.Instance.OnOfficerHovered += OnOfficerHoveredCb;
            CommandCenterController.Instance.OnOfficerSelected += OnOfficerSelectedCb;


            // Every display part starts hidden and the object itself starts inactive;
            // BuildSimulationSequence turns them back on.
            hoveredOfficerIndicatorUI.gameObject.SetActive(false);
            officerSelectionIndicator.alpha = 0;
            gameObject.SetActive(false);

            foreach (ExpeditionIndicatorOfficerUI _officer in indicatorOfficerUIs) {
                _officer.isSelectable = false;
            }

            // Slot i shows officer i. With 5 slots and 3 officers, slots 0 to 2 are attached and
            // made fully transparent, and slots 3 and 4 are deactivated; officers beyond the slot
            // count get no indicator.
            for (int i = 0; i < indicatorOfficerUIs.Count; i++) {
                if (i < GameState.PlayerState.Battleship.Officers.Count) {
                    indicatorOfficerUIs[i].AttachTo(GameState.PlayerState.Battleship.Officers[i],attachedObject, false);
                    indicatorOfficerUIs[i].GetComponent<CanvasGroup>().alpha = 0;
                }else{
                    indicatorOfficerUIs[i].gameObject.SetActive(false);
                }
            }

        }

        protected override void _Refresh() {}

        protected override void _Reset() {
            // Checked for null so that reset still works when no command center instance exists.
            if(CommandCenterController.Instance != null){
                CommandCenterController.Instance.OnOfficerSelected -= OnOfficerSelectedCb;
                CommandCenterController.Instance.OnOfficerHovered -= OnOfficerHoveredCb;
            }
        }

        //---- CALLBACK ----

        private void OnOfficerSelectedCb(CommandCenterOfficerVizPrefab _officerViz) {
            officerSelectionIndicator.gameObject.SetActive(false);
        }

        private void OnOfficerHoveredCb(CommandCenterOfficerVizPrefab _officerViz){
            // Unity's object truth test treats a destroyed viz like null, so in both cases the
            // hover indicator is hidden.
            if (_officerViz){
                ShowOfficerAdequation(_officerViz.LinkedOfficerState);
            } else {
                ShowOfficerAdequation(null);
            }
        }

        //---- METHODS ----

        private void ShowOfficerAdequation(OfficerState _officerState) {
            if (_officerState != null) {
                hoveredOfficerIndicatorUI.AttachTo(_officerState,attachedObject, false);
                hoveredOfficerIndicatorUI.GetComponent<UIGroupManager>().Show(-1);
            } else {
                hoveredOfficerIndicatorUI.GetComponent<UIGroupManager>().Hide(0);
            }
        }

        //---- SIMULATION SEQUENCE ----


        public Sequence BuildSimulationSequence(float _duration)
        {
            foreach (ExpeditionIndicatorOfficerUI _officer in indicatorOfficerUIs)
            {
                _officer.isSelectable = false;
            }

            TimingsConfiguration timingsConfiguration = GameConfig.Configuration.TimingsConfiguration;
            gameObject.SetActive(true);

            Sequence displaySequence = DOTween.Sequence();
            gaugeFiller.GetComponent<CanvasGroup>().alpha = 1;
            officerSelectionIndicator.gameObject.SetActive(true);
            officerSelectionIndicator.alpha = 0;

            int selectableCount = 0;

            foreach (ExpeditionIndicatorOfficerUI officer in indicatorOfficerUIs)
            {
                // Slots deactivated in _Init are skipped, so only officers that have an indicator
                // are counted and faded.
                if (officer.gameObject.activeSelf)
                {
                    selectableCount++;
                }
            }

            // The fades run one after another and split the duration: 3 seconds over 3 active
            // slots gives 1 second each. With no active slot the result is not finite, but no fade
            // is appended.
            float officerFadeIn = _duration / selectableCount;
            foreach (ExpeditionIndicatorOfficerUI officer in indicatorOfficerUIs)
            {
                if (officer.gameObject.activeSelf)
                {
                    displaySequence.Append(officer.GetComponent<CanvasGroup>().DOFade(1, officerFadeIn));
                }
            }

            float finalisationDuration = timingsConfiguration.FadeOutDefault + timingsConfiguration.FadeInDefault;

            // Duration is read on each update, after the fades below are appended, so the gauge
            // tracks only the officer fades. With 3 s of officer fades and 0.5 s each for fade out
            // and fade in, the total is 4 s and the denominator 3 s; at 1.5 s elapsed the gauge
            // reads 0.5, and the ratio passes 1 during the final fades.
            displaySequence.OnUpdate(
                () => { gaugeFiller.SetPercent(displaySequence.Elapsed(true) / (displaySequence.Duration(true) - finalisationDuration)); }
            );
            displaySequence.Append(   gaugeFiller.GetComponent<CanvasGroup>().DOFade(0, timingsConfiguration.FadeOutDefault));
            displaySequence.Append(officerSelectionIndicator.DOFade(1, timingsConfiguration.FadeInDefault) );
            // Runs at the very end. Only here do the indicators become selectable again after
            // being locked when the sequence was built, and the tutorial attempts start only then.
            displaySequence.AppendCallback(
                () => {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_ScanResult_Subscan_Completed, null);
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_Skill_Compute_Stop, null);
                    foreach (ExpeditionIndicatorOfficerUI _officer in indicatorOfficerUIs)
                    {
                        _officer.isSelectable = true;
                    }

                    TutorialController.TryStartTutorial(TutorialKey.xpcommando, 0.5f, false);
                    TutorialController.TryStartTutorial(TutorialKey.xpartefact, 0f, false);
                    TutorialController.TryStartTutorial(TutorialKey.xpthreat, 0f, false);
                    TutorialController.TryStartTutorial(TutorialKey.xpretreat, 0f, false);
                    TutorialController.TryStartTutorial(TutorialKey.xpofficer_survival, 0f, false);
                    TutorialController.TryStartTutorial(TutorialKey.xpresource, 0f, false);
                    TutorialController.TryStartTutorial(TutorialKey.xpcommando_survival, 0f, false);
                }
            );
            return displaySequence;
        }
    }
}

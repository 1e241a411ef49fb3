/*
 * Runs the expedition preparation screen: Init sets timings and resets the widgets, and a scan
 * click chains a scanning tween, a move of the central POI that brings its ground onto an anchor,
 * and a modifier display. Once that display completes, AfterScanCompleted runs the simulation and
 * opens officer selection. Selection callbacks enable the launch button, and launching raises
 * OnOfficerChosen. Init must run before the scan, because it captures the POI pose that the
 * transition restores. OnDestroy drops the event subscriptions and kills the stored tweens.
 */
using System;
using CryingSuns.PlayerStatus;
using CryingSuns.UI;
using CryingSuns.Tools.Audio;
using UnityEngine;
using DG.Tweening;
using CryingSuns.UITools;

using TMPro;
using CryingSuns.Tools.Internationalization;
using Action = System.Action;

namespace CryingSuns.Expedition
{
    public class ExpeditionOfficerChoiceScreen : UIGroupManager
    {
        /// <summary>
        /// Raised by StartExpeditionButtonClick with selectedOfficer, which is null when no officer
        /// is currently selected.
        /// </summary>
        public UnityEngine.Events.UnityAction<OfficerState> OnOfficerChosen;

        [Header("Timings")]
        [SerializeField] float simulationDuration = 1f;

        OfficerState selectedOfficer;
        /// <summary>
        /// Passed to BuildScanningSequence; Init overwrites it with 1.1 on a repeat expedition.
        /// </summary>
        [SerializeField] float scanningDuration;
        /// <summary>
        /// Total length of MoveGroundToAnchor's sequence, which also sets its internal offsets in
        /// thirds and halves; Init overwrites it with 0.9 on a repeat expedition.
        /// </summary>
        [SerializeField] float mapAppearingDuration;

        [Header("Fields")]
        [SerializeField] GameObject scanButton;
        [SerializeField] GenericButton launchExpeditionButton;

        [SerializeField] TMP_Text expeditionCost;
        [SerializeField] TMP_Text commandosRequirement;

        [SerializeField] UIGroupManager commandoWarning;
        [SerializeField] UITranslate commandoWarningTxt;

        [SerializeField] TMP_Text planetName;

        [SerializeField] GameObject leftPart;

        [SerializeField] ExpeditionModifierListViz expeditionModifierListViz;

        [SerializeField] ExpeditionIndicatorOfficerUI selectedOfficerIndicatorUI;

        [SerializeField] GameObject selectedCommandoIndicatorUI;

        [SerializeField] ExpeditionSimulationViz expeditionSimulationViz;

        [SerializeField] ExpeditionCentralPOI expeditionCentralPOI;

        [SerializeField] ExpeditionGround expeditionGround;

        [SerializeField] Transform groundPreparePositionAnchor;
        [SerializeField] Transform groundMissionPositionAnchor;

        [SerializeField] GenericButton quitButton;

		private ExpeditionModel expeditionModel;

        /// <summary>
        /// Both hold the central POI's transform, not the ground's; they are captured at the end of
        /// Init and restored by BuildTransitionPoiToGroundSequence.
        /// </summary>
        private Vector3 expeditionGroundInitialLocalPosition;
        private Vector3 expeditionGroundInitialLocalScale;

        /// <summary>
        /// The three chained tweens are kept so OnDestroy can kill whichever is still active.
        /// </summary>
        private Tween scanTween;
        private Tween transitionPoiToGroundSequence;
        private Tween modifierTween;

        public void Init(ExpeditionModel _expeditionModel)
        {
            // A repeat expedition or confined mode shortens all three timings.
            if (GameState.CurrentSaveState.hasDoneFirstExpedition || RootScene.GameInConfinedMode)
            {
                simulationDuration *= 0.5f;
                scanningDuration = 1.1f;
                mapAppearingDuration = 0.9f;
            }

            expeditionModel = _expeditionModel;

            commandoWarning.InstantHide(false);

            launchExpeditionButton.interactable = false;
            launchExpeditionButton.gameObject.SetActive(false);

            // Calls the override below, so this also plays the preparation sound and sets the quit
            // button's visibility.
            Show(0, 0.5f);

            selectedOfficerIndicatorUI.gameObject.SetActive(false);
            selectedCommandoIndicatorUI.GetComponent<UIGroupManager>().InstantHide(false);


            scanButton.SetActive(true);
            leftPart.SetActive(false);

            // Removed again in OnDestroy; the handler does nothing.
            GameState.PlayerState.Battleship.UpgradeModel.OnLevelUpgraded += OnLevelUpgradedCb;

			// sim viz
			expeditionSimulationViz.AttachTo(expeditionModel, false);
			UpdateRequirementsInCommandos();

			planetName.text = GameState.PlayerState.CurrentPOI.name;
       	    expeditionModifierListViz.AttachTo(_expeditionModel, false);

            CommandCenterController.Instance.DeactivateOfficerHoverPanel();

            expeditionGroundInitialLocalPosition = expeditionCentralPOI.transform.localPosition;
            expeditionGroundInitialLocalScale = expeditionCentralPOI.transform.localScale;
        }

        public void OnScanButtonClicked()
        {
            scanButton.SetActive(false);
            leftPart.SetActive(true);
            // Each stage starts in the previous stage's OnComplete: scan, then three audio events,
            // then the POI-to-ground transition, then the modifier list, then AfterScanCompleted.
            // The transition registers itself for speed-up inside MoveGroundToAnchor, so only the
            // modifier tween is registered here.
            scanTween = expeditionCentralPOI.BuildScanningSequence(scanningDuration).OnComplete(() =>
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStopRadarMovement, null);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartRadarZoom, null);
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Exp_ScanPlanet_Zoom, null);
                transitionPoiToGroundSequence = BuildTransitionPoiToGroundSequence().OnComplete(() =>
                {   
                    modifierTween = expeditionModifierListViz.BuildDisplayingSequence().OnComplete(AfterScanCompleted);
                    TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, modifierTween);
                });
            });
        }

        /// <summary>
        /// Tweens the central POI so the ground's offset lands on the anchor. It rotates by the
        /// rotation that turns the ground's world rotation into the anchor's, and scales to
        /// anchor-to-ground lossy ratio. The ground-minus-POI offset is rotated and multiplied by
        /// the local scale change, and subtracting that from the anchor gives the POI target.
        /// Example: anchor lossy 2, ground lossy 0.5 → ratio 4; with POI local scale 2 the offset
        /// is doubled.
        /// </summary>
        public Sequence MoveGroundToAnchor(Transform _anchor)
        {
            Sequence sequence = DOTween.Sequence();

            Quaternion fromToAnchorRotation = _anchor.rotation * Quaternion.Inverse(expeditionGround.transform.rotation);
            Quaternion finalRotation = fromToAnchorRotation * expeditionCentralPOI.transform.rotation;

            Quaternion initQuaternion = expeditionCentralPOI.transform.rotation;

            // Slerp from the rotation sampled now, so the rotation is fixed when the sequence is
            // built, not when it plays.
            sequence.Insert(0, DOTween.To(x => expeditionCentralPOI.transform.rotation = Quaternion.Slerp(initQuaternion, finalRotation, x), 0, 1, mapAppearingDuration));

            float resizingScaleRatio = _anchor.lossyScale.x / expeditionGround.transform.lossyScale.x;
            sequence.Insert(0, expeditionCentralPOI.transform.DOScale(resizingScaleRatio, mapAppearingDuration));

            float resizingLocalScaleRatio = resizingScaleRatio / expeditionCentralPOI.transform.localScale.x;

            Vector3 posDif = expeditionGround.transform.position - expeditionCentralPOI.transform.position;
            Vector3 fromGroundToCenterPoi = fromToAnchorRotation * posDif * resizingLocalScaleRatio;
            Vector3 fromAnchorToTargetPosition = _anchor.position - fromGroundToCenterPoi;

            sequence.Insert(0, expeditionCentralPOI.transform.DOMove(fromAnchorToTargetPosition, mapAppearingDuration));

            // The planet fades out over the whole duration, while the reticles and the timer group
            // fade out over the first half.
            sequence.Insert(0, expeditionCentralPOI.PlanetRenderer.material.DOColor(new Color(1, 1, 1, 0), mapAppearingDuration));

            sequence.Insert(0, expeditionCentralPOI.ScannerReticleInner.DOFade(0, mapAppearingDuration / 2f));
            sequence.Insert(0, expeditionCentralPOI.ScannerReticleMoving.DOFade(0, mapAppearingDuration / 2f));
            sequence.Insert(0, expeditionCentralPOI.ScannerReticleOuter.DOFade(0, mapAppearingDuration / 2f));

            sequence.Insert(0, expeditionCentralPOI.ScanningTimerImage.transform.parent.GetComponent<CanvasGroup>().DOFade(0, mapAppearingDuration / 2f));


            // The ground is made transparent and flat before being activated, so it does not pop
            // in at full opacity.
            expeditionGround.GroundRenderer.material.SetFloat("_Displacement", 0);
            expeditionGround.GroundRenderer.material.SetColor("_Color", new Color(1, 1, 1, 0));
            expeditionGround.gameObject.SetActive(true);

            // With 0.9s, the ground fades in from 0.3s to 0.9s and its displacement rises from 0
            // to 0.15 between 0.6s and 0.9s. After that the POI's first particle system object,
            // inactive ones included, is switched off.
            sequence.Insert(mapAppearingDuration / 3.0f, expeditionGround.GroundRenderer.material.DOColor(new Color(1, 1, 1, 1), (2.0f * mapAppearingDuration) / 3.0f));
            sequence.Insert((2.0f * mapAppearingDuration) / 3.0f, expeditionGround.GroundRenderer.material.DOFloat(0.15f, "_Displacement", mapAppearingDuration / 3.0f).OnComplete(() => expeditionCentralPOI.GetComponentInChildren<ParticleSystem>(true).gameObject.SetActive(false)));

            // Registering here covers both public transitions; the caller gets the same sequence.
            TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, sequence);
            return sequence;
        }

        public Sequence BuildTransitionPoiToGroundSequence()
        {

            // Restores the pose from Init so the transition always starts from the screen's layout
            // position.
            expeditionCentralPOI.transform.localPosition = expeditionGroundInitialLocalPosition;
            expeditionCentralPOI.transform.localScale = expeditionGroundInitialLocalScale;

            return MoveGroundToAnchor(groundPreparePositionAnchor);
        }

        public Sequence BuildTransitionGroundToMissionSequence()
        {
            // Starts from a fixed local pose, not the Init pose, before moving to the mission
            // anchor.
            expeditionCentralPOI.transform.localPosition = new Vector3(0, 0, 10);
            expeditionCentralPOI.transform.localScale = new Vector3(1, 1, 1);

            return MoveGroundToAnchor(groundMissionPositionAnchor);
        }

        public void AfterScanCompleted()
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionSkillMatchingStartComputing, null);
            // Removing before adding keeps a single subscription if this runs more than once.
            CommandCenterController.Instance.OnOfficerSelected -= OnOfficerSelectedCb;
            var simulationTween = expeditionSimulationViz.BuildSimulationSequence(simulationDuration);
            TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, simulationTween);
            CommandCenterController.Instance.OnOfficerSelected += OnOfficerSelectedCb;
            CommandCenterController.Instance.EnableOfficerSelection(true, true);
            
            launchExpeditionButton.gameObject.SetActive(true);
            
            selectedCommandoIndicatorUI.GetComponent<UIGroupManager>().Show(-1f);
            // Delayed 0.5s so the warning follows the commando indicator's appearance.
            UpdateOptimalCommandoWarning(0.5f);
        }

        private void OnLevelUpgradedCb(UpgradeItem _ugradeItem)
        {
        }

        private void UpdateRequirementsInCommandos()
        {
            // Only the minimum commando count and the embark count for argument 0 are displayed;
            // the embark count is shown as the expedition cost.
            int commandoMinNb = expeditionModel.GetMinCommandos();
            int defaultExpeditionTeamSize = GameConfig.Configuration.ExpeditionConfiguration.DefaultExpeditionTeamSize;
            int costInExpeditionMoney = expeditionModel.GetCommandoCountToEmbark(0);

            commandosRequirement.text = commandoMinNb.ToString();
            expeditionCost.text = costInExpeditionMoney.ToString();
        }

        void UpdateOptimalCommandoWarning(float _delay = 0)
        {
            // The warning shows while fewer commandos embark than the maximum, e.g. embark 3 with
            // max 4 fills COMMANDO_COUNT with "4". Otherwise it hides over 0.25s.
            int embark = expeditionModel.GetCommandoCountToEmbark(0);
            int max = expeditionModel.GetMaxCommandos(0);
            if (embark < max)
            {
                commandoWarningTxt.UpdateWithValues(new string[] { "COMMANDO_COUNT", max.ToString() });
                commandoWarning.Show(_delay, 0.5f);
            }
            else
                commandoWarning.Hide(0f, 0.25f);
        }

        public override void Show(float _delay, float _duration)
        {
            base.Show(_delay, _duration);
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartPreparation, null);

            // The quit button is hidden until the first expedition has been done, so this screen
            // cannot be left by it on the first run.
            quitButton.gameObject.SetActive(GameState.CurrentSaveState.hasDoneFirstExpedition);
        }

        void OnDestroy()
        {
            GameState.PlayerState.Battleship.UpgradeModel.OnLevelUpgraded -= OnLevelUpgradedCb;

            // Instance is checked for null here, unlike the other CommandCenterController calls.
            if (CommandCenterController.Instance != null)
                CommandCenterController.Instance.OnOfficerSelected -= OnOfficerSelectedCb;

            // Only tweens that are still active are killed.
            if (scanTween != null && scanTween.IsActive())
                scanTween.Kill();
            if (transitionPoiToGroundSequence != null && transitionPoiToGroundSequence.IsActive())
                transitionPoiToGroundSequence.Kill();
            if (modifierTween != null && modifierTween.IsActive())
                modifierTween.Kill();
        }

        private void OnOfficerSelectedCb(CommandCenterOfficerVizPrefab _officerViz)
        {
            // A null view or an unselected officer clears the choice and disables launch.
            if (_officerViz != null && _officerViz.LinkedOfficerState.Selected)
            {
                selectedOfficer = _officerViz.LinkedOfficerState;
                launchExpeditionButton.interactable = true;
                // Hiding instantly before reattaching and showing replays the indicator's
                // appearance for each newly chosen officer.
                selectedOfficerIndicatorUI.GetComponent<UIGroupManager>().InstantHide(false);
                selectedOfficerIndicatorUI.AttachTo(selectedOfficer, expeditionModel, false);
                selectedOfficerIndicatorUI.GetComponent<UIGroupManager>().Show(-1f);
                selectedOfficerIndicatorUI.isSelectable = true;
            }
            else
            {
                selectedOfficer = null;
                launchExpeditionButton.interactable = false;
                selectedOfficerIndicatorUI.AttachTo(null, expeditionModel, false);
            }
        }

        public void StartExpeditionButtonClick()
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartButtonClick, null);
            // Selection is detached and disabled before the event is raised, so later clicks
            // cannot change the chosen officer.
            CommandCenterController.Instance.OnOfficerSelected -= OnOfficerSelectedCb;
            CommandCenterController.Instance.DisableOfficerSelection();
            if (OnOfficerChosen != null)
                OnOfficerChosen(selectedOfficer);
        }

        public void AbortExpedition()
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionAbortPreparation, null);
            // Leaves through SceneHolder's "forceExit" event, sent with this screen as its source.
            SceneHolder.TriggerEvent(this, "forceExit");
        }
    }
}

/*
 * Runs one expedition in the command center scene as a chain of steps. Most public Start...
 * methods begin an animation, dialog or UI panel, and the matching private callback unsubscribes
 * itself and raises one of the public UnityAction events so an outside driver can call the next
 * step. InitializeExpeditionModel builds ExpeditionModel, and the first officer choice wraps it in
 * an ExpeditionProgress that the situation, outcome, orders and final-result steps then read. The
 * usual order is: init, officer choice, brief, officer leave, transport, map, then repeated move,
 * situation, outcome and orders rounds, then officer return and final result. The speed-up toggle
 * and the middle mouse button or S key are combined in RefreshSpeed and sent to TimeManager and
 * the audio engine.
 */
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Rendering;
using CryingSuns.Space;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UITools;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
    public class ExpeditionSceneController : MonoBehaviour
    {
        /// <summary>
        /// Step-completion events raised by the callbacks below. Most are checked for null first,
        /// but OnOfficerGone and OnOfficerReturned are invoked directly, so they must have a
        /// listener before the leave and return animations finish.
        /// </summary>
        public UnityAction OnSituationStarting;
        public UnityAction OnSituationOccurred;
        public UnityAction OnOfficerChosen;
        public UnityAction OnBriefEnded;
        public UnityAction OnOfficerGone;
        public UnityAction OnOfficerReturned;
        public UnityAction OnTransportArrived;
        public UnityAction OnMapShown;
        public UnityAction OnOutcomeUpdated;
        public UnityAction OnEnded;
        public UnityAction OnFailed;
        public UnityAction OnContinueExpedition;
        public UnityAction OnRetreatFromExpedtion;
        public UnityAction OnFinalResultAcknowledged;

        /// <summary>
        /// Every transmission-panel call goes through this property, so expeditionSceneView must be
        /// assigned before any orders, victory or failure step runs.
        /// </summary>
        public TransmissionModuleUI TransmissionModuleUI
        { get { return expeditionSceneView.TransmissionModuleUI; } }

        /// <summary>
        /// Null until InitializeExpeditionModel runs; every later step reads it.
        /// </summary>
        public ExpeditionModel ExpeditionModel { get; private set; }
        /// <summary>
        /// Created by the first officer choice and then kept; choosing again only replaces its
        /// leading officer.
        /// </summary>
        public ExpeditionProgress ExpeditionProgress { get; private set; }

        /// <summary>
        /// Can be assigned in the inspector; otherwise StartApplyingNextSituation instantiates it
        /// once and reuses it for each situation.
        /// </summary>
        [SerializeField] private ExpeditionSituationViz situationViz;
        /// <summary>
        /// In confined mode this seeds the expedition and is advanced by one when the model is
        /// rebuilt with _increment. Outside confined mode it is overwritten with the loaded model's
        /// seed.
        /// </summary>
        [SerializeField]
        [Tooltip("Seed. Use -1 for random")]
        private int confinedExpeditionSeed;
        [SerializeField]
        [GenericDatabaseId(DatabaseType.Dialogs, true)]
        private string briefDialogId;
        [SerializeField] private ExpeditionSceneView expeditionSceneView;
        [SerializeField] private TeamVitalsController teamVitalsController;

        [Header( "Speed up" )]
        [SerializeField]
        private float speedUpTimeFactor = 2;
        [SerializeField]
        private float middleMouseTimeUpSpeedFactor = 2;
        [SerializeField] private TMP_Text speedText;
        [SerializeField] private Toggle speedUpToggle;
        [SerializeField] private GameObject speedUpHolder;
        /// <summary>
        /// isSpedUp mirrors the toggle and isMouseSped mirrors the held input; RefreshSpeed reads
        /// both.
        /// </summary>
        private bool isSpedUp; private bool isMouseSped;
        /// <summary>
        /// Decided in InitializeExpeditionModel; true only after the first expedition has been done
        /// or in confined mode.
        /// </summary>
        private bool shouldShowSpeedUp;
        /// <summary>
        /// Becomes true once the map is shown and false on retreat, victory end or failure. While
        /// true, holding the speed-up input shows the fast-forward cursor instead of the default
        /// one.
        /// </summary>
        private bool canShowFastForwardMosueIndicator = false;

        [Header("Audio Settings")]
        [Range(0, 1)]
        [SerializeField] private float danger1Threshold = 0.25f;
        [Range(0, 1)]
        [SerializeField] private float danger2Threshold = 0.5f;
        [Range(0, 1)]
        [SerializeField] private float danger3Threshold = 0.75f;
        private int dangerState = 0;

        /// <summary>
        /// Same pattern as the danger thresholds, applied to the ratio of successful situations and
        /// tracked by successState.
        /// </summary>
        [Range(0, 1)]
        [SerializeField] private float success1Threshold = 0.25f;
        [Range(0, 1)]
        [SerializeField] private float success2Threshold = 0.5f;
        [Range(0, 1)]
        [SerializeField] private float success3Threshold = 0.75f;
        private int successState = 0;

        [SerializeField]
        private ExpeditionSituationRailroad expeditionSituationRailroad;
        [SerializeField]
        private ExpeditionCollectedReward expeditionCollectedReward;

        /// <summary>
        /// Found in Awake on the first camera tagged HoloCam, enabled for this controller's
        /// lifetime and disabled again in OnDestroy.
        /// </summary>
        private PerspectiveCameraFieldMaintainer holoCamFieldMaintainer;

        private BattleshipStateUI battleshipStateUI;
        /// <summary>
        /// Lazily searches the scene and caches the result. While nothing is found, each read
        /// searches the scene again.
        /// </summary>
        private BattleshipStateUI BattleshipStateUI
        {
            get
            {
                if(battleshipStateUI == null)
                {
                    battleshipStateUI = FindObjectOfType<BattleshipStateUI>();
                }

                return battleshipStateUI;
            }
        }

        /// <summary>
        /// Draws a fresh value from UnityEngine.Random on every read rather than from the
        /// expedition's seeded randomizer, so two reads can disagree; each read is true about half
        /// the time.
        /// </summary>
        public bool CurrentSituationNeedsOrders
        {
            get { return UnityEngine.Random.value < 0.5f; }
        }

        private FadingImageEffects[] fadingImageEffects;
        /// <summary>
        /// The scene is searched once and the array is cached, even if it is empty. With no
        /// FadingImageEffects present this returns null, and the leave and return animations
        /// dereference it directly.
        /// </summary>
        private FadingImageEffects FadingImageEffect
        {
            get
            {
                if (fadingImageEffects == null) { fadingImageEffects = FindObjectsOfType<FadingImageEffects>(); }
                if (fadingImageEffects.Length == 0) { return null; }
                return fadingImageEffects[0];
            }
        }

        /// <summary>
        /// Camera.allCameras lists only enabled cameras, so a disabled HoloCam is not picked up,
        /// and the maintainer stays untouched.
        /// </summary>
        private void Awake()
        {
            Camera camToControl = null;
            foreach ( Camera cam in Camera.allCameras )
            {
                if ( cam.tag == "HoloCam" )
                {
                    camToControl = cam;
                    break;
                }
            }

            if ( camToControl != null )
            {
                holoCamFieldMaintainer = camToControl.GetComponent<PerspectiveCameraFieldMaintainer>();
                if ( holoCamFieldMaintainer != null )
                {
                    holoCamFieldMaintainer.enabled = true;
                }
            }
        }

        private void OnDestroy()
        {
            if ( holoCamFieldMaintainer != null )
            {
                holoCamFieldMaintainer.enabled = false;
            }
        }

        #region Board

        /// <summary>
        /// Resets per-expedition UI and audio state, then builds or loads the model. This must run
        /// before StartChoosingOfficer, which passes ExpeditionModel to the officer choice.
        /// </summary>
        public void InitializeExpeditionModel( bool _increment = false )
        {
            shouldShowSpeedUp = GameState.CurrentSaveState.hasDoneFirstExpedition || RootScene.GameInConfinedMode;
            // When shown, the holder stays active but hidden at once; StartShowingExpeditionMap
            // reveals it later.
            speedUpHolder.SetActive( shouldShowSpeedUp );
            if( shouldShowSpeedUp )
            {
                speedUpHolder.GetComponent<UIGroupManager>().InstantHide();
            }
            speedUpToggle.isOn = false;
            // Clearing both states lets the danger and progress music cues fire again in the new
            // expedition.
            dangerState = 0;
            successState = 0;

            // Confined mode builds a standalone expedition from the serialized seed instead of
            // reading the player's current point of interest.
            if (RootScene.GameInConfinedMode)
            {
                var expeditionConfiguration = GameConfig.Configuration.ExpeditionConfiguration;

                #region First create the expedition
                // Calling again with _increment true gives a different expedition each time, e.g.
                // seed 5 becomes 6 before the randomizer is made.
                if ( _increment )
                {
                    ++confinedExpeditionSeed;
                }

                SeededRandomizer rd = new SeededRandomizer( confinedExpeditionSeed );

                // The same randomizer first picks the modifier id and then spawns the child
                // randomizer handed to the model.
                string predicamentModifierId = ExpeditionConfiguration.GetExpeditionArtefactModifierId( rd );
                ExpeditionModel = new ExpeditionModel( expeditionConfiguration.DefaultExpeditionTeamSize,
                                                       rd.CreateChild(),
                                                       predicamentModifierId );
                ExpeditionModel.SetSafeStops();
                #endregion

                #region Then apply the Audio
                WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.CommandCenterMusicNormal );
                #endregion
            }
            else
            {
                // Normal play takes the expedition already generated for the current point of
                // interest.
                ExpeditionModel = GameState.PlayerState.CurrentPOI.Expedition;
                #region If this is the first expedition, pick the last officer and simplify the expedition for them
                // The Application.isPlaying guard keeps the save-state check and simplification
                // out of edit-mode calls.
                if( Application.isPlaying && !GameState.CurrentSaveState.hasDoneFirstExpedition )
                {
                    int nbOfOfficers = GameState.PlayerState.Battleship.Officers.Count;
                    if ( nbOfOfficers > 0 )
                    {
                        // The last officer in the battleship's list is the one the expedition is
                        // simplified for.
                        OfficerState leadingOfficer = GameState.PlayerState.Battleship.Officers[ nbOfOfficers - 1 ];
                        ExpeditionModel.SimplifyExpeditionFor( leadingOfficer.Skills );
                    }
                }
                #endregion

                ExpeditionModel.SetSafeStops();
                // Copying the model's seed back keeps confinedExpeditionSeed in step with the
                // loaded expedition.
                confinedExpeditionSeed = ExpeditionModel.Randomizer.Seed;
            }
        }

        #endregion

        #region PreExpedition

        /// <summary>
        /// Can be called again to re-pick an officer, so the handler is removed before it is added
        /// to avoid a double subscription.
        /// </summary>
        public void StartChoosingOfficer()
        {
            expeditionSceneView.OnOfficerChosen -= OnOfficerChosenCb;
            expeditionSceneView.OnOfficerChosen += OnOfficerChosenCb;

            expeditionSceneView.expeditionGround.gameObject.SetActive( false );

            // Restore current officer ( if exist)
            if( ExpeditionProgress != null && ExpeditionProgress.LeadingOfficer != null )
            {
                FindObjectOfType<AllCharactersController>().ShowOfficer( ExpeditionProgress.LeadingOfficer );
            }

            // Clears the previous dialog, path and landing point so a re-entered choice starts
            // from a clean map.
            expeditionSceneView.DialogController.ClearDialogInProgress();
            expeditionSceneView.expeditionPathViz.ClearPath();
            expeditionSceneView.landingPoint.gameObject.SetActive( false );
            expeditionSceneView.ShowOfficerChoice( ExpeditionModel );
        }

        /// <summary>
        /// The first choice creates the progress from the model; later choices keep the same
        /// progress and swap only the leader.
        /// </summary>
        private void OnOfficerChosenCb(OfficerState _officer)
        {
            if ( ExpeditionProgress == null )
            {
                ExpeditionProgress = new ExpeditionProgress( _officer, ExpeditionModel );
            }
            else
            {
                ExpeditionProgress.SetLeadingOfficer( _officer );
            }

            if ( OnOfficerChosen != null ) { OnOfficerChosen(); }
        }

        public void StartExpeditionBrief()
        {
            // The hidden handler removes itself, so each call triggers the brief logic only once.
            expeditionSceneView.OnOfficerChoiceHidden += OnOfficerChoiceHiddenCb;
            expeditionSceneView.HideOfficerChoice();
        }

        private void OnOfficerChoiceHiddenCb()
        {
            expeditionSceneView.OnOfficerChoiceHidden -= OnOfficerChoiceHiddenCb;
            // Only the first expedition plays the brief dialog, spoken by the chosen officer;
            // otherwise the brief-ended step runs at once.
            if( GameState.CurrentSaveState.hasDoneFirstExpedition )
            {
                OnBriefIdahoEndedCb();
            }
            else
            {
                CommandCenterView.Instance.SelectOfficerForDialog( ExpeditionProgress.LeadingOfficer );
                expeditionSceneView.DialogController.OnDialogCompletedEvent.AddListener( OnBriefIdahoEndedCb );
                expeditionSceneView.DialogController.StartWithDialogId( briefDialogId );
            }
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ExpeditionStartBriefing);
        }

        private void OnBriefIdahoEndedCb()
        {
            // Removing a listener that was never added does nothing, so this also works on the
            // path without dialog.
            expeditionSceneView.DialogController.OnDialogCompletedEvent.RemoveListener( OnBriefIdahoEndedCb );
            WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionStopBriefing );

            if ( OnBriefEnded != null ) { OnBriefEnded(); }
        }

        /// <summary>
        /// Both fade handlers are attached before the fade starts. The to-black handler swaps the
        /// scene while the screen is dark, and the from-black handler ends the step.
        /// </summary>
        public void StartOfficerLeaveAnimation()
        {
            FadingImageEffect.OnFadeToBlackFinished += ApplyChangesAfterOfficerLeave;
            FadingImageEffect.OnFadeFromBlackFinished += EndOfficerLeaveAnimation;

            float commandCenterHidingDuration = 1;

            FadingImageEffect.Ellipsis( commandCenterHidingDuration, 0.5f,
                                        commandCenterHidingDuration,
                                        null, null, Ease.OutQuad, Ease.OutQuad );
        }

        /// <summary>
        /// Runs while the screen is black, so the officer disappears from the room unseen.
        /// </summary>
        private void ApplyChangesAfterOfficerLeave()
        {
            CommandCenterView.Instance.LightenCommandCenter();
            FadingImageEffect.OnFadeToBlackFinished -= ApplyChangesAfterOfficerLeave;
            OfficerState leadingOfficer = ExpeditionProgress.LeadingOfficer;
            FindObjectOfType<AllCharactersController>().HideOfficer( leadingOfficer );
        }

        /// <summary>
        /// Detaches itself and raises OnOfficerGone without a null check.
        /// </summary>
        public void EndOfficerLeaveAnimation()
        {
            FadingImageEffect.OnFadeFromBlackFinished -= EndOfficerLeaveAnimation;
            OnOfficerGone();
        }

        public void StartTransportLeavingAnimation()
        {
            WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionTransportLeaving );
            StellarSystemController.Instance.Shuttle.SendShuttle();
            // The landed handler is attached after SendShuttle returns, so it only catches a
            // landing reported after that call.
            StellarSystemController.Instance.Shuttle.OnShuttleLanded += OnTransportLandedCb;
        }

        private void OnTransportLandedCb()
        {
            WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionTransportLanding );
            StellarSystemController.Instance.Shuttle.OnShuttleLanded -= OnTransportLandedCb;
            if ( OnTransportArrived != null ) { OnTransportArrived(); }
            // Applies the current speed-up state once the shuttle has landed.
            RefreshSpeed();
        }

        public void StartShowingExpeditionMap()
        {
            // Reveals the speed controls and restores the player's saved fast-forward choice from
            // the last expedition.
            if ( shouldShowSpeedUp )
            {
                speedUpHolder.GetComponent<UIGroupManager>().Show();
                speedUpToggle.isOn = GameState.CurrentSaveState.isExpeditionFastForward;
            }
            canShowFastForwardMosueIndicator = true;

            WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionShowLandingEffectOnPlanet );
            CommandCenterView.Instance.DarkenCommandCenter();

            WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionStart );

            WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.UI_Exp_Intro );

            // The path takes a child of the progress randomizer, so its layout comes from the
            // expedition's seed. The marker is first placed with 0 and placed again with 0.5f once
            // the map tween completes.
            expeditionSceneView.expeditionPathViz.Init( ExpeditionProgress.Randomizer.CreateChild(), ExpeditionProgress.SituationCount );
            expeditionSceneView.expeditionGround.SetMarkerPosition( expeditionSceneView.expeditionPathViz.CurrentPathPosition,
                                                                    expeditionSceneView.expeditionPathViz.PercentForArrival,
                                                                    0   );
            Tween tween = expeditionSceneView.ShowMap().OnComplete( StartShowingLandingPosition );
            // Registering the map tween under the expedition origin makes user speed-up apply to
            // it; OnOutcomeAcknowledgedCb clears these registrations.
            TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, tween);
        }

        private void StartShowingLandingPosition()
        {
            expeditionSceneView.expeditionGround.SetMarkerPosition( expeditionSceneView.expeditionPathViz.CurrentPathPosition,
                                                                    expeditionSceneView.expeditionPathViz.PercentForArrival,
                                                                    0.5f   );

            expeditionSceneView.landingPoint.gameObject.SetActive( true );
            (expeditionSceneView.landingPoint.transform as RectTransform).anchoredPosition = expeditionSceneView.expeditionPathViz.StartingPosition;

            expeditionSceneView.landingPoint.OnShown += OnLandingPointShown;
            WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionMapShowLandingPosition );
            expeditionSceneView.landingPoint.Show();
            // The animator speed is copied once from the current speed factor and is not updated
            // if the speed changes later.
            expeditionSceneView.landingPoint.GetComponent<Animator>().speed = TimeManager.Instance.UserSpeedupTimeFactor;
        }

        private void OnLandingPointShown( Displayable _lanfingPoint )
        {
            expeditionSceneView.landingPoint.OnShown -= OnLandingPointShown;
            StartShowingTeamVitals();
        }

        /// <summary>
        /// Team vitals signal completion through OnTeamVitalsDisplayed, which ends the map step.
        /// The reward panel is sized from the model's artefact and predicament counts.
        /// </summary>
        private void StartShowingTeamVitals()
        {
            teamVitalsController.OnTeamVitalsDisplayed += ExpeditionMapShown;
            teamVitalsController.InitFromExpedition( ExpeditionProgress );

            expeditionCollectedReward.Init( ExpeditionModel.ArtefactCount,
                                            ExpeditionModel.PredicamentCount );
        }

        private void ExpeditionMapShown()
        {
            teamVitalsController.OnTeamVitalsDisplayed -= ExpeditionMapShown;

            if ( OnMapShown != null ) { OnMapShown(); }
        }

        /// <summary>
        /// OnPathPartDone marks the end of one leg of the path; MoveEndedCb detaches both move
        /// handlers, so every leg needs a new StartMoving call.
        /// </summary>
        public void StartMoving()
        {
            expeditionSceneView.expeditionPathViz.OnPathPartDone += MoveEndedCb;
            expeditionSceneView.expeditionPathViz.StartMoving();
            expeditionSceneView.expeditionPathViz.OnMoved += OnMovedCb;
        }

        /// <summary>
        /// Keeps the ground marker in step with the path each time the path reports movement.
        /// </summary>
        private void OnMovedCb()
        {
            expeditionSceneView.expeditionGround.SetMarkerPosition( expeditionSceneView.expeditionPathViz.CurrentPathPosition,
                                                                    expeditionSceneView.expeditionPathViz.PercentForArrival,
                                                                    0.5f   );
        }

        private void MoveEndedCb()
        {
            expeditionSceneView.expeditionPathViz.OnMoved -= OnMovedCb;
            expeditionSceneView.expeditionPathViz.OnPathPartDone -= MoveEndedCb;
            if ( OnSituationStarting != null )
            { OnSituationStarting(); }
        }

        /// <summary>
        /// The final situation is not added to the railroad strip; OnSituationEndedCb keeps the
        /// same rule.
        /// </summary>
        public void StartApplyingNextSituation()
        {
            if( !ExpeditionProgress.NextSituation.IsFinalSituation )
            {
                expeditionSituationRailroad.ShowSituation( ExpeditionProgress.NextSituation );
            }

            if( situationViz == null )
            {
                situationViz = Instantiate( expeditionSceneView.expeditionSituationVizPrefab, expeditionSceneView.situationHolder );
            }

            situationViz.gameObject.SetActive( true );
            // The viz is reactivated and re-initialised for each situation because
            // OnSituationEndedCb hides it.
            situationViz.Init( ExpeditionProgress, expeditionSceneView.expeditionGround.DestItemToFollow, teamVitalsController, expeditionSceneView.sayneteHolder );

            // Ground rotation stays stopped during predicaments and artefacts and resumes when the
            // situation ends.
            if ( ExpeditionProgress.NextSituation.type == ExpeditionSituationType.Predicament
                 || ExpeditionProgress.NextSituation.type == ExpeditionSituationType.Artefact )
            {
                expeditionSceneView.expeditionGround.StopRotation = true;
            }

            situationViz.OnSituationEnded += OnSituationEndedCb;
        }

        /// <summary>
        /// Hides the viz, records the computed situation in the railroad and reward panels, then
        /// raises OnSituationOccurred. While the expedition is still running, it updates the music
        /// cues.
        /// </summary>
        private void OnSituationEndedCb( ExpeditionSituationViz _expeditionSituationViz )
        {
            _expeditionSituationViz.OnSituationEnded -= OnSituationEndedCb;
            situationViz.Hide();

            if ( !ExpeditionProgress.LastSituationComputed.IsFinalSituation )
            {
                expeditionSituationRailroad.FullyDisplayLastSituation();
            }

            expeditionCollectedReward.UpdateWith( ExpeditionProgress.LastSituationComputed );

            expeditionSceneView.expeditionGround.StopRotation = false;

            if ( OnSituationOccurred != null ) { OnSituationOccurred(); }

            // Music cues only change while the expedition is in progress; victory, defeat and
            // retreat states skip them.
            if ( ExpeditionProgress.ProgressStatus == ExpeditionProgressStatus.InProgress )
            {
                // Dead commandos weigh twice as much as wounded ones, over twice the team size,
                // which gives 0 to 1. For example, 4 commandos with 1 dead and 2 wounded give
                // (2+2)/8 = 0.5. With the default thresholds that is not above 0.5, so only danger
                // 1 plays. With an empty team the ratio is 0/0, which is NaN and fails every
                // comparison, so no cue plays.
                float expeditionDangerStatus = ( (float)ExpeditionProgress.DeadCommandoCount *2
                                                   + (float)ExpeditionProgress.WoundedCommandoCount ) 
                                               / ( ExpeditionProgress.CommandosInExpedition.Length * 2.0f );
                // The else-if chain plays only the highest newly reached level. A jump straight
                // from 0 to 0.8 plays danger 3, and the lower cues are then blocked because
                // dangerState is already 3.
                if ( expeditionDangerStatus > danger3Threshold && dangerState < 3 )
                {
                    dangerState = 3;
                    WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionDanger3 );
                }
                else if ( expeditionDangerStatus > danger2Threshold && dangerState < 2 )
                {
                    dangerState = 2;
                    WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionDanger2 );
                }
                else if ( expeditionDangerStatus > danger1Threshold && dangerState < 1 )
                {
                    dangerState = 1;
                    WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionDanger1 );
                }

                // The float denominator makes this a float division. For example, 2 successful
                // situations out of 5 give 2/4 = 0.5, which reaches only progress level 1 with the
                // default thresholds.
                float expeditionSuccessStatus = ExpeditionProgress.SuccessfulSituationCount
                                                / ( (float)ExpeditionProgress.SituationCount - 1.0f );

                if (expeditionSuccessStatus > success3Threshold && successState < 3)
                {
                    successState = 3;
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Mus_Exp_Progress_3);
                }
                else if (expeditionSuccessStatus > success2Threshold && successState < 2)
                {
                    successState = 2;
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Mus_Exp_Progress_2);
                }
                else if (expeditionSuccessStatus > success1Threshold && successState < 1)
                {
                    successState = 1;
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Mus_Exp_Progress_1);
                }
            }
        }

        /// <summary>
        /// In progress raises OnOutcomeUpdated. Victory shows the final signal and waits for the
        /// player's continue before ending. Defeat fails at once. The retreat statuses do nothing
        /// here.
        /// </summary>
        public void StartUpdatingSituationOutcome()
        {
            if( ExpeditionProgress.ProgressStatus == ExpeditionProgressStatus.InProgress )
            {
                SituationOutcomeUpdated();
            }

            if ( ExpeditionProgress.ProgressStatus == ExpeditionProgressStatus.Victory )
            {
                TransmissionModuleUI.Show( ExpeditionProgress );
                TransmissionModuleUI.FinalSignal();
                TransmissionModuleUI.OnContinueExpedition += ExpeditionEnded;
            }
            else if ( ExpeditionProgress.ProgressStatus == ExpeditionProgressStatus.Defeat )
            {
                ExpeditionFailed();
            }
        }

        private void SituationOutcomeUpdated()
        {
            if ( OnOutcomeUpdated != null ) { OnOutcomeUpdated(); }
        }

        /// <summary>
        /// The player gets a continue-or-retreat choice only at a safe stop that is not the final
        /// situation; everywhere else the expedition continues at once.
        /// </summary>
        public void ListenToOrders()
        {
            if ( ExpeditionProgress.LastSituationComputed.isSafeStop
                 && !ExpeditionProgress.LastSituationComputed.IsFinalSituation )
            {
                TransmissionModuleUI.Show( ExpeditionProgress );
                TransmissionModuleUI.RefreshSignalFromSituation( ExpeditionProgress.LastSituationComputed );
                TransmissionModuleUI.OnContinueExpedition += ContinueExpeditionCb;
                TransmissionModuleUI.OnRetreatFromExpedition += RetreatFromExpeditionCb;
            }
            else
            {
                if ( OnContinueExpedition != null )
                { OnContinueExpedition(); }
            }
        }

        /// <summary>
        /// Both panel handlers are removed on either answer so the next safe stop does not fire
        /// this step twice.
        /// </summary>
        private void ContinueExpeditionCb()
        {
            TransmissionModuleUI.Hide();
			TransmissionModuleUI.OnContinueExpedition -= ContinueExpeditionCb;
			TransmissionModuleUI.OnRetreatFromExpedition -= RetreatFromExpeditionCb;
            if ( OnContinueExpedition != null ) { OnContinueExpedition(); }
        }

        /// <summary>
        /// The panel is not hidden on retreat; HideTransmissionModule does that and also removes
        /// the same handlers.
        /// </summary>
        private void RetreatFromExpeditionCb( RetreatChoiceType _retreatChoice )
        {
            TransmissionModuleUI.OnContinueExpedition -= ContinueExpeditionCb;
            TransmissionModuleUI.OnRetreatFromExpedition -= RetreatFromExpeditionCb;

            ExpeditionProgress.RetreatFromExpedition( _retreatChoice );
            canShowFastForwardMosueIndicator = false;
            if ( OnRetreatFromExpedtion != null ) { OnRetreatFromExpedtion(); }
        }

        /// <summary>
        /// Runs when the player confirms the victory signal.
        /// </summary>
        private void ExpeditionEnded()
        {
            TransmissionModuleUI.OnContinueExpedition -= ExpeditionEnded;
            canShowFastForwardMosueIndicator = false;
            if ( OnEnded != null ) { OnEnded(); }
        }

        /// <summary>
        /// Also stops the artefact transmission sound that may still be playing.
        /// </summary>
        private void ExpeditionFailed()
        {
            TransmissionModuleUI.Hide();
            WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.UI_Exp_Artifact_Transmission_Stop );
            canShowFastForwardMosueIndicator = false;
            if ( OnFailed != null ) { OnFailed(); }
        }


        public void HideTransmissionModule()
        {
            TransmissionModuleUI.Hide();
            TransmissionModuleUI.OnContinueExpedition -= ContinueExpeditionCb;
            TransmissionModuleUI.OnRetreatFromExpedition -= RetreatFromExpeditionCb;
        }

        /// <summary>
        /// Clears the map UI, then fades to black. Destroying the situation holder's children also
        /// destroys an instantiated situationViz, and the cached field then compares equal to null,
        /// so the next expedition instantiates a new one.
        /// </summary>
        public void StartOfficerReturnAnimation()
        {
            speedUpHolder.GetComponent<UIGroupManager>().Hide(0);
            expeditionSituationRailroad.gameObject.SetActive( false );
            expeditionCollectedReward.gameObject.SetActive( false );

            expeditionSceneView.expeditionGround.Hide();
            expeditionSceneView.situationHolder.DestroyChildren(0, false, false);
            expeditionSceneView.expeditionPathViz.ClearPath();

            FadingImageEffect.OnFadeToBlackFinished += ApplyChangesDuringOfficerReturnBlack;
            FadingImageEffect.OnFadeFromBlackFinished += EndOfficerReturnAnimation;

            FadingImageEffect.Ellipsis( 1, 0.5f, 1, null, null, Ease.OutQuad, Ease.OutQuad );
        }

        /// <summary>
        /// Runs while the screen is black. Surviving officers are restored before being shown
        /// again; a dead officer is shown without Restore.
        /// </summary>
        private void ApplyChangesDuringOfficerReturnBlack()
        {
            FadingImageEffect.OnFadeToBlackFinished -= ApplyChangesDuringOfficerReturnBlack;
            OfficerState leadingOfficer = ExpeditionProgress.LeadingOfficer;
            AllCharactersController allCharacterController = FindObjectOfType<AllCharactersController>();

            if ( !leadingOfficer.HasDied )
            {
                leadingOfficer.Restore();
            }

            allCharacterController.ShowOfficer( leadingOfficer );

            expeditionSceneView.HideMap();
            teamVitalsController.Hide(0);
        }

        /// <summary>
        /// Detaches itself and raises OnOfficerReturned without a null check.
        /// </summary>
        private void EndOfficerReturnAnimation()
        {
            FadingImageEffect.OnFadeFromBlackFinished -= EndOfficerReturnAnimation;

            CommandCenterView.Instance.LightenCommandCenter();
            OnOfficerReturned();
        }

        /// <summary>
        /// Picks the outcome context and sound for the final status and grants victory
        /// achievements. It then hands the outcome to the shared result UI, whose acknowledgement
        /// finishes the expedition.
        /// </summary>
        public void ShowFinalResult()
        {
            OutcomeContext outcomeContext;

            switch ( ExpeditionProgress.ProgressStatus )
            {
                case ExpeditionProgressStatus.Victory:
                    outcomeContext = OutcomeContext.ExpeditionSuccess;
                    WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionSucceeds );

                    // Achievements are skipped for simplified first expeditions.
                    if ( !ExpeditionModel.isSimplified )
                    {
                        // The outcome stores commando losses as a negative amount, so it is
                        // negated. For example, -2 becomes 2 lost, and with 2 commandos sent that
                        // grants the all-commandos-lost achievement.
                        int lostCommando = -ExpeditionProgress.OutcomeToApply.GetAmount( OutcomeItemType.Commando );
                        int actualCommando = ExpeditionProgress.CommandosInExpedition.Length;

                        if ( lostCommando == 0 )
                        {
                            if ( ExpeditionModel.PredicamentCount == 0 )
                            {
                                GameState.CurrentSaveState.AchievementsModel.Achieve( GameConfig.ProdDefinitions.Achievements.WinExpeditionNoMonsterNoloss );
                            }
                            else
                            {
                                GameState.CurrentSaveState.AchievementsModel.Achieve( GameConfig.ProdDefinitions.Achievements.WinExpeditionMonsterNoloss );
                            }
                        }
                        else if ( lostCommando == actualCommando )
                        {
                            GameState.CurrentSaveState.AchievementsModel.Achieve( GameConfig.ProdDefinitions.Achievements.WinExpeditionAllCommandoLoss );
                        }

                        if ( ExpeditionModel.hadSandwormSaynette )
                        {
                            GameState.CurrentSaveState.AchievementsModel.Achieve( GameConfig.ProdDefinitions.Achievements.SandWorm );
                        }

                        if ( ExpeditionModel.hadKoshMechSaynette )
                        {
                            GameState.CurrentSaveState.AchievementsModel.Achieve( GameConfig.ProdDefinitions.Achievements.Robot );
                        }
                    }
                    break;
                case ExpeditionProgressStatus.RetreatWithoutScrap:
                    outcomeContext = OutcomeContext.ExpeditionRetreatWithoutScrap;
                    WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionRetreat );
                    break;
                case ExpeditionProgressStatus.RetreatWithoutInjured:
                    outcomeContext = OutcomeContext.ExpeditionRetreatWithoutInjured;
                    WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionRetreat );
                    break;
                case ExpeditionProgressStatus.Defeat:
                    // On defeat only the commando part of the outcome is kept.
                    ExpeditionProgress.OutcomeToApply.RemoveAllBut( OutcomeItemType.Commando );
                    outcomeContext = OutcomeContext.ExpeditionFailure;
                    WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionFails );
                    break;
                default:
                    outcomeContext = OutcomeContext.ExpeditionFailure;
                    WwiseEventLinks.TriggerNamedLink( WwiseEventLinkNames.ExpeditionFails );

                    Assert.IsTrue( false, "Not handheld expedition status " + ExpeditionProgress.ProgressStatus );
                    break;
            }

            // The handler is attached before Init so an acknowledgement raised during Init is
            // still caught.
            CommandCenterController.Instance.OutcomeResultUI.OnOutcomeAcknowledged += OnOutcomeAcknowledgedCb;
            CommandCenterController.Instance.OutcomeResultUI.Init( ExpeditionProgress.OutcomeToApply,
                                                                   outcomeContext,
                                                                   ExpeditionProgress.OutcomeAlreadyApplied );
        }

        #endregion

        #region Speed up and slow down

        /// <summary>
        /// Reacts only to changes in the held state of the middle mouse button or S key, so the
        /// cursor and speed are refreshed once per press and once per release.
        /// </summary>
        public void Update()
        {
            if( Input.GetMouseButton( 2 ) || Input.GetKey( KeyCode.S ) )
            {
                if( !isMouseSped )
                {
                    isMouseSped = true;

                    if ( canShowFastForwardMosueIndicator )
                    {
                        MouseFeedback.Instance.SetCursor( GameConfig.Configuration.CursorsConfiguration.FastforwardCursor );
                    }
                    else
                    {
                        MouseFeedback.Instance.ResetAll();
                    }

                    RefreshSpeed();
                }
            }
            else if( isMouseSped )
            {
                isMouseSped = false;
                MouseFeedback.Instance.ResetAll();
                RefreshSpeed();
            }
        }

        /// <summary>
        /// Repeated values are ignored so the speed is only recomputed on a real change.
        /// </summary>
        public void OnFastSpeedToggle( bool _sped )
        {
            if( isSpedUp != _sped )
            {
                isSpedUp = _sped;
                RefreshSpeed();
            }
        }

        /// <summary>
        /// The base factor is 2 and the label shows half of it. With both factors at 2 and both
        /// inputs active, 2*2*2 = 8 is shown as x4 and sets the audio value to 3. With neither
        /// active, 2 is shown as x1 and sets the audio value to 2, because 2 is not below 2. The
        /// value 1 is reached only when the inspector factors are set below 1.
        /// </summary>
        public void RefreshSpeed()
        {
            float speedFactor = 2;
            if( isSpedUp ) { speedFactor *= speedUpTimeFactor; }
            if( isMouseSped ) { speedFactor *= middleMouseTimeUpSpeedFactor; }
            speedText.text = "x" + (speedFactor / 2).ERoundStr();

            float timeClampRTPC = 1;
            if ( speedFactor < 2 ) { timeClampRTPC = 1; }
            else if ( speedFactor < 3 ) { timeClampRTPC = 2; }
            else { timeClampRTPC = 3; }
            AkSoundEngine.SetRTPCValue( "Expedition_Speed", timeClampRTPC );
            TimeManager.Instance.SetUserSpeedupTimeFactor( speedFactor );
        }
        #endregion

        #region
        /// <summary>
        /// Outside confined mode, the point of interest is marked done and the toggle state is
        /// saved before OnFastSpeedToggle(false) clears it, so the next expedition restores the
        /// player's choice. The speed and expedition tweens are then reset, and the command center
        /// is told the scene came from an expedition.
        /// </summary>
        private void OnOutcomeAcknowledgedCb( OutcomeResult _result )
        {
            if ( !RootScene.GameInConfinedMode )
            {
                GameState.PlayerState.CurrentPOI.MarkExpeditionAsDone();
                GameState.CurrentSaveState.isExpeditionFastForward = isSpedUp;
            }

            OnFastSpeedToggle( false );
            TimeManager.Instance.CleanUserSpeedUpTweens( TimeManager.TweenOrigin.expedition );

            CommandCenterController.Instance.OutcomeResultUI.OnOutcomeAcknowledged -= OnOutcomeAcknowledgedCb;
            CommandCenterController.Instance.shouldResetMusicAtMove = true;
            CommandCenterController.Instance.directFromExpedition = true;
            if ( OnFinalResultAcknowledged != null ) { OnFinalResultAcknowledged(); }
        }
        #endregion
    }
}

/*
 * Runs the fight scene as a listener on a state machine. Handlers tied to the states Init,
 * FightSetup, Showing, Tutorial, Fight, Hidding, Victory and ShowDefeatDialog do their work, then
 * send string events back through SceneHolder to move the machine on. Showing runs a DOTween
 * sequence that carries the shared system camera from the system view to a fight view. After that
 * the battlefield UI is shown, then the hex grid UI, and each step starts from the previous one's
 * OnShown callback; hiding runs in the reverse order. Surrender, victory and defeat pass an
 * OutcomeResult to the command center panels, with hasWon, outcomeResult and VictoryFromSurrender
 * carried from the dialog to its acknowledgement. A static singleInstance, set in Awake, backs
 * static helpers that convert between world space and the controller's local fight space.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using CryingSuns.Tools;
using CryingSuns.Tutorial;
using CryingSuns.Outcomes;
using CryingSuns.Tools.Internationalization;
using UnityEngine.Assertions;
using CryingSuns.Space;
using DG.Tweening;

namespace CryingSuns.Fight
{
	/// <summary>
	/// Controle la scène de combat.
	/// </summary>
	public class FightController : FsmListenerBehaviour
	{
		#region [Champs, Accesseurs]

		/// <summary>
		/// Phase of the camera transition, written only by callbacks on the transition sequences:
		/// TransitioningToFight or TransitioningToSystem when a sequence starts, InFight or
		/// InSystem when it completes.
		/// </summary>
		public enum FightVisibilityStatus
		{
			InSystem,
			TransitioningToSystem,
			TransitioningToFight,
			InFight,
		}

		/// <summary>
		/// Length of every tween in both camera sequences, so the player ship slide, the camera
		/// move and the rotation, post-processing and light blend all end together.
		/// </summary>
		public const float CAMERA_TRANSITION_DURATION = 1.5f;
		public const float CAMERA_QUICK_TRANSITION_DURATION = 1f;

		/// <summary>
		/// Local offset of the player ship's top view when it is off screen: 4 units along -Y from
		/// its rest position at zero. It slides in from here and back out to here.
		/// </summary>
		public static readonly Vector3 PLAYER_BATTLESHIP_OUT_OF_CAM_POSITION = Vector3.down * 4f;

		/// <summary>
		/// Given the battlefield UI and hex grid UI handles in Awake; the Showing and Hidding state
		/// handlers wait on its OnShown and OnHidden events.
		/// </summary>
		public DisplayableHandleMany displayableHandle = new DisplayableHandleMany();
		public DisplayableHandle CamerasDisplayableHandle = new DisplayableHandle();

		[SerializeField] private FightBuilder fightBuilder = null;
		[SerializeField] private Transform cameraAngleViewPosition = null;
		[SerializeField] private List<GameObject> fightOnlyItems = new List<GameObject>();
		[SerializeField] private FightDirectionalLightSetup directionalLightSetup = null;

		[SerializeField] private HexGabaritUI battleshipWeaponGabarit = null;
		[SerializeField] private HexGabaritUI battleshipDesinationWeaponGabarit = null;
		[SerializeField] private HexPathUI hexPathUI = null;
		[SerializeField] private HexGabaritUI hexGabaritUI = null;

		/// <summary>
		/// The camera tween that is running now. It is replaced on each show or hide, and the
		/// previous one is killed first so that two sequences never drive the camera at once.
		/// </summary>
		private Sequence camerasTransitionSequence = null;
		/// <summary>
		/// Transform whose position and rotation define the fight-view pose of the camera; set to
		/// cameraAngleViewPosition in Awake.
		/// </summary>
		private Transform currentCameraPosition = null;
		private static FightController singleInstance = null;
		/// <summary>
		/// Reward built at fight setup from the fight descriptor. It is replaced by
		/// surrenderOutcomeResult when a surrender is accepted, and stolen scrap is added to it on
		/// victory.
		/// </summary>
		private OutcomeResult outcomeResult;
		private OutcomeResult surrenderOutcomeResult;
		/// <summary>
		/// Post-fight results from the run state, passed to the outcome panel next to
		/// outcomeResult.
		/// </summary>
		private OutcomeResult displayedResult;
		/// <summary>
		/// Set by ShowVictoryDialog or ShowDefeatDialog and read when the outcome is acknowledged,
		/// to choose between the victory path and the defeat path.
		/// </summary>
		private bool hasWon;

		public static FightController Instance => singleInstance;

		/// <summary>
		/// The fight has no camera of its own; transitions move this stellar system camera.
		/// </summary>
		public static Camera ReferenceCamera => StellarSystemController.Instance.SystemCamera;
		
		/// <summary>
		/// True only while the state machine is in the Tutorial or Fight state.
		/// </summary>
		public bool ShoulShowBattleshipStateUI => this.CurrentStateStr == "Tutorial" || this.CurrentStateStr == "Fight";

		public float CameraTransitionSequenceNormalizedTime
		{
			// Progress from 0 to 1 of the current camera sequence, or 0 if no sequence has been
			// created yet.
			get => camerasTransitionSequence == null ? 0 : camerasTransitionSequence.ElapsedPercentage();
		}

		public FightVisibilityStatus VisibilityStatus { get; private set; }

		public Vector3 EnemyAnchorRelativePosition
		{
			// World-space vector from the enemy visual anchor to this controller's position.
			get => transform.position - fightBuilder.EnemyVisualAnchor.position;
		}


		//For Surrender
		private bool VictoryFromSurrender { get; set; }

		#endregion

		#region [MonoBehaviour]

		//===============================================================================
		protected override void Awake()
		{
			base.Awake();

			// A second controller that awakens before the first is destroyed trips this assertion.
			// OnDestroy clears the field only when it still points to that same instance.
			Assert.IsNull(FightController.singleInstance, "There should be only one FightController at the same time");
			FightController.singleInstance = this;

			displayableHandle.target = this;
			CamerasDisplayableHandle.target = ReferenceCamera;
			// These two additions make the aggregated handle follow the battlefield UI and the hex
			// grid.
			displayableHandle.AddHandle(BattlefieldUI.Instance.displayableHandle);
			displayableHandle.AddHandle(HexGridUI.Instance.displayableHandle);

			// The scene starts with the UI hidden, the fight-only objects off and no camera
			// sequence.
			InstantHide();

			currentCameraPosition = cameraAngleViewPosition;

			// Registers the fight light so that it receives the system's ambiance, before its
			// intensity is driven by the camera blend.
			StellarSystemController.Instance.AddStellarAmbianceConsumer(directionalLightSetup);
			//We start with no lighting, it becomes more lighty when camera moves to fight view
			directionalLightSetup.Intensity = 0;
			
		}

		//===============================================================================
		public void ToggleFightView()
		{
			// Only kills a running camera sequence, leaving the camera wherever it was stopped.
			this.CleanCameraTransitionSequence();
		}


		//===============================================================================
		public void SetupNewFight()
		{
			// The battlefield must exist before the builder fills it and before the surrender
			// event below can be subscribed to.
			Battlefield.CreateInstance();

			fightBuilder.SetupNewFight();

			// Removed again in OnDestroy, and only while a battlefield exists.
			Battlefield.Instance.OnEnemySurrenderProposal += this.ShowSurrenderDialog;

			// Cleared so that a surrender accepted in an earlier fight does not skip this fight's
			// explosion.
			VictoryFromSurrender = false;

			// Taken once here; ShowVictoryDialog later adds stolen scrap to this same object.
			outcomeResult = GameState.PlayerState.CurrentFightDescriptor.GetFightOutcomeResult();
		}


		//===============================================================================
		public void StartShowing()
		{
			// Only sends "start-showing" to the state machine; the camera sequence is built in
			// StartShowingFromFsm, reached from the Showing state handler.
			SceneHolder.TriggerEvent( this, "start-showing" );
		}

		//===============================================================================
		private Sequence NewCamerasTransitionToFightSequence()
		{
			// Three tweens are inserted at time 0, so they run in parallel for 1.5 s. Rotation is
			// not a DOTween rotate: one float goes from 0 to 1 and drives the slerp, the
			// post-processing blend and the light intensity together, so the three stay in step.
			var transitionSequence = DOTween.Sequence();

			StellarSystemController.Instance.MoveFightToSystemView(this);

			// The ship is reset to the off-screen offset so that the slide always starts from the
			// same place. It is only activated when the tween starts.
			fightBuilder.PlayerBattleshipTopViz.transform.localPosition = PLAYER_BATTLESHIP_OUT_OF_CAM_POSITION;
			var playerBattleshipTweener = fightBuilder.PlayerBattleshipTopViz.transform
				.DOLocalMove( Vector3.zero, CAMERA_TRANSITION_DURATION )
				.OnStart( () => fightBuilder.PlayerBattleshipTopViz.gameObject.SetActive( true ) );

			transitionSequence.Insert( 0, playerBattleshipTweener );
			transitionSequence.Insert( 0, StellarSystemController.Instance.SystemCamera.transform
				.DOMove( GetSystemCameraPosition_FightView(), CAMERA_TRANSITION_DURATION ) );
			transitionSequence.Insert( 0, DOTween.To(
				x => {
					// Both slerp ends are recomputed on every update because they read live
					// transforms, so the camera follows if the anchors move during the transition.
					StellarSystemController.Instance.SystemCamera.transform.rotation =
						Quaternion.Slerp( GetSystemCameraRotation_SystemView(),
							GetSystemCameraRotation_FightView(), x );
					
					StellarSystemController.Instance.LerpPostProcessingFromSystemToFight(x);
					
					directionalLightSetup.Intensity = x;
				}, 0f, 1f, CAMERA_TRANSITION_DURATION
			) );

			return transitionSequence;
		}

		//===============================================================================
		private Vector3 GetFightCameraPosition_SystemView()
		{
			//On calcule la valeur de la position en vue-système en fonction de la position de la caméra dans la battlefield
			Vector3 positionRelativeToBsHolder = StellarSystemController.Instance.GetCameraPositionRelativeToBsHolder();
			// The camera offset, taken relative to the battleship holder, is placed around the
			// enemy visual anchor. This gives the pose the fight camera would have in system view.
			return fightBuilder.EnemyVisualAnchor.TransformPoint(positionRelativeToBsHolder);
		}

		//===============================================================================
		private Quaternion GetFightCameraRotation_SystemView()
		{
			//On calcule la valeur de la position en vue-système en fonction de la rotation de la caméra dans la battlefield
			Quaternion rot = StellarSystemController.Instance.GetCameraRotationRelativeToBsHolder();
			// Same mapping for rotation: the anchor's rotation composed with the camera's relative
			// rotation.
			return fightBuilder.EnemyVisualAnchor.rotation * rot;
		}

		//===============================================================================
		private Vector3 GetSystemCameraPosition_SystemView()
		{
			return StellarSystemController.Instance.GetCameraPosition_systemMode();
		}

		//===============================================================================
		private Quaternion GetSystemCameraRotation_SystemView()
		{
			return StellarSystemController.Instance.GetCameraRotation_systemMode();
		}

		//===============================================================================
		private Vector3 GetFightCameraPosition_FightView()
		{
			// The fight-view pose is the currentCameraPosition transform itself.
			return currentCameraPosition.position;
		}

		//===============================================================================
		private Quaternion GetFightCameraRotation_FightView()
		{
			return currentCameraPosition.rotation;
		}

		//===============================================================================
		private Vector3 GetSystemCameraPosition_FightView()
		{
			//Pour la position, on "combine" le rapport de position entre les deux vues
			Vector3 fightSystemRel = Quaternion.Inverse( GetFightCameraRotation_SystemView() ) *
			                         ( GetFightCameraPosition_FightView() - GetFightCameraPosition_SystemView() );

			// The offset from the fight camera's system-view pose to its fight-view pose is
			// written in the frame of the system-view rotation, then replayed from the system
			// camera's own system pose. Example: with a system-view rotation of identity, an
			// offset of (0,0,-10) and a system camera turned 90° about Y, the result is the system
			// position plus (-10,0,0).
			return GetSystemCameraPosition_SystemView() + GetSystemCameraRotation_SystemView() * fightSystemRel;
		}

		//===============================================================================
		private Quaternion GetSystemCameraRotation_FightView()
		{
			//Pour la rotation, on "combine" le rapport de rotation entre les deux vues
			Quaternion rel = Quaternion.Inverse( GetFightCameraRotation_SystemView() ) *
			                 GetFightCameraRotation_FightView();

			// Example: if the fight view is the system-view rotation turned 30° about its local X,
			// the system camera ends at its own system rotation turned 30° about its local X.
			return GetSystemCameraRotation_SystemView() * rel;
		}

		//===============================================================================
		private Sequence NewCamerasTransitionToSystemSequence()
		{
			// Mirror of the transition to fight. The slerp runs from the fight rotation to the
			// system rotation, post-processing and light use 1-x so they fade from 1 to 0, and the
			// ship is deactivated when its slide completes.
			var transitionSequence = DOTween.Sequence();

			var playerBattleshipTweener = fightBuilder.PlayerBattleshipTopViz.transform
				.DOLocalMove( PLAYER_BATTLESHIP_OUT_OF_CAM_POSITION, CAMERA_TRANSITION_DURATION )
				.OnComplete( () => fightBuilder.PlayerBattleshipTopViz.gameObject.SetActive( false ) );
			transitionSequence.Insert( 0, playerBattleshipTweener );
			transitionSequence.Insert( 0, StellarSystemController.Instance.SystemCamera.transform
				.DOMove( GetSystemCameraPosition_SystemView(), CAMERA_TRANSITION_DURATION ) );
			transitionSequence.Insert( 0, DOTween.To(
				x => {
					StellarSystemController.Instance.SystemCamera.transform.rotation =
						Quaternion.Slerp( GetSystemCameraRotation_FightView(),
							GetSystemCameraRotation_SystemView(), x );
					
					StellarSystemController.Instance.LerpPostProcessingFromSystemToFight(1-x);
					
					directionalLightSetup.Intensity = 1 - x;
				}, 0f, 1f, CAMERA_TRANSITION_DURATION
			) );

			return transitionSequence;
		}

		//===============================================================================
		private void CleanCameraTransitionSequence()
		{
			// IsActive is false once a tween has been killed or has completed. Kill(false) stops
			// without jumping to the end, so OnComplete does not run and VisibilityStatus keeps
			// its previous phase.
			if ( camerasTransitionSequence != null && camerasTransitionSequence.IsActive() )
			{
				camerasTransitionSequence.Kill( false );
			}
		}

		//===============================================================================
		private void StartShowingFromFsm()
		{
			CleanCameraTransitionSequence();
			camerasTransitionSequence = NewCamerasTransitionToFightSequence();
			// The status is set on start and not on creation, so it changes only once the sequence
			// actually plays.
			camerasTransitionSequence.OnStart( () => VisibilityStatus = FightVisibilityStatus.TransitioningToFight );
			// Completion of the camera move starts the next link in the chain: showing the
			// battlefield UI.
			camerasTransitionSequence.OnComplete( OnTransitionToFightCameraCb );
		}

		//===============================================================================
		private void OnTransitionToFightCameraCb()
		{
			VisibilityStatus = FightVisibilityStatus.InFight;

			// Diffuse la showing de la battlefield quand caméra position pour vue combat
			BattlefieldUI.Instance.displayableHandle.OnShown -= OnBattlefieldShownCb;
			// Removing before adding keeps the handler from being attached twice if this callback
			// runs again before the battlefield UI is shown.
			BattlefieldUI.Instance.displayableHandle.OnShown += OnBattlefieldShownCb;

			BattlefieldUI.Instance.StartShowing();
		}

		//===============================================================================
		private void OnBattlefieldShownCb( AbstractDisplayableHandle _handleOfItemShown )
		{
			BattlefieldUI.Instance.displayableHandle.OnShown -= OnBattlefieldShownCb;
			
			// The battlefield is paused once its UI is visible, before the grid appears.
			Battlefield.Pause(true);
			
			// Diffuse la showing du hexgrid
			HexGridUI.Instance.displayableHandle.OnShown -= OnHexGridUIShownCb;
			HexGridUI.Instance.displayableHandle.OnShown += OnHexGridUIShownCb;

			HexGridUI.Instance.StartShowing();
		}

		//===============================================================================
		private void OnHexGridUIShownCb( AbstractDisplayableHandle _handleOfItemShown )
		{
			HexGridUI.Instance.displayableHandle.OnShown -= OnHexGridUIShownCb;

			//Affiche les élements additionnels du combat
			Battlefield.Instance.PlayerBattleship.InitForFight();
			Battlefield.Instance.EnemyBattleship.InitForFight();

			foreach ( GameObject fightItem in fightOnlyItems )
			{
				fightItem.SetActive( true );
			}

			// affiche les UI d'état de vaisseau
			fightBuilder.InitializeBattleshipStateUIs();
		}

		//===============================================================================
		public void StartHidding()
		{
			// Only sends "start-hidding"; the actual hiding starts in OnHiddingEntered.
			SceneHolder.TriggerEvent( this, "start-hidding" );
		}

		//===============================================================================
		private void StartHidingFromFsm()
		{
			// Ordres de hider
			BattlefieldUI.Instance.StartHiding();
			HexGridUI.Instance.StartHiding();

			// On diffuse le nextState quand les deux sont cachées
			HexGridUI.Instance.displayableHandle.OnHidden += OnGridHiddenCb;
		}

		//===============================================================================
		private void OnGridHiddenCb( AbstractDisplayableHandle _handleOfItemHidden )
		{
			HexGridUI.Instance.displayableHandle.OnHidden -= OnGridHiddenCb;
			CleanCameraTransitionSequence();

			// The return sequence is built only after the UI is gone, and the fight-only objects
			// are turned off as it starts.
			camerasTransitionSequence = NewCamerasTransitionToSystemSequence();
			camerasTransitionSequence.OnStart( () => VisibilityStatus = FightVisibilityStatus.TransitioningToSystem );
			camerasTransitionSequence.OnComplete( () => VisibilityStatus = FightVisibilityStatus.InSystem );

			foreach ( var fightItem in fightOnlyItems )
			{
				fightItem.SetActive( false );
			}
		}

		//===============================================================================
		private void RestoreBattleshipStateUI( bool _withDocks )
		{
			// Shows the command center's battleship state UI and sets whether its docks are
			// visible.
			PlayerStatus.BattleshipStateUI battleshipStateUI = CommandCenterView.Instance.PlayerBattleshipStateUI;
			battleshipStateUI.Show();
			battleshipStateUI.SetDockVisibility( _withDocks );
		}

		//===============================================================================
		public void InstantHide()
		{
			// Hides without animation. A running camera sequence is killed where it stands, so the
			// camera pose and light intensity stay wherever the sequence stopped.
			BattlefieldUI.Instance.InstantHide();
			HexGridUI.Instance.InstantHide();

			this.CleanCameraTransitionSequence();

			foreach ( var fightItem in fightOnlyItems )
			{
				fightItem.SetActive( false );
			}
		}

		//===============================================================================
		public void ShowSurrenderDialog()
		{
			// Subscribed before Display so that the player's answer reaches OnSurrenderConfirmCb,
			// which removes this subscription.
			CommandCenterController.SurrenderPanelUI.OnPanelClosed += this.OnSurrenderConfirmCb;

			// Read again each time the dialog opens, then kept so that an accepted surrender can
			// reuse it.
			surrenderOutcomeResult = GameState.PlayerState.CurrentFightDescriptor.GetSurrenderOutcomeResult();

			CommandCenterView.Instance.ShowResourceForSurrender();

			CommandCenterController.SurrenderPanelUI
				.Display( i18n.t( "cs.fight.surrender.title" ),
					i18n.t( "cs.fight.surrender.message" ), surrenderOutcomeResult );
		}

		//===============================================================================
		public void OnSurrenderConfirmCb( bool _accepted )
		{
			// With no command center instance, nothing below runs, including the unsubscribe.
			if ( CommandCenterController.Instance != null )
			{
				CommandCenterController.SurrenderPanelUI.OnPanelClosed -= this.OnSurrenderConfirmCb;

				CommandCenterView.Instance.HideResourceFromSurrender();

				if ( _accepted )
				{
					// The surrender reward replaces the fight reward, so the victory panel shows
					// it, and the flag makes VictoryAcknowledged skip the enemy explosion.
					outcomeResult = surrenderOutcomeResult;
					VictoryFromSurrender = true;

					if ( Battlefield.HasInstance )
					{
						// Victory is triggered only if a battlefield still exists.
						Battlefield.Instance.TriggerPlayerVictory();
					}
				}
				else
				{
					VictoryFromSurrender = false;
					// On refusal the battlefield's previous speed is restored.
					Battlefield.RestorePreviousSpeed();
				}
			}
		}

		//===============================================================================
		public void ShowVictoryDialog()
		{
			// Read by OnOutcomeAcknowledgedButtonClick to route to VictoryAcknowledged.
			hasWon = true;

			PlayerController.Instance.DeselectSelectable();

			//Cleaning
			StellarSystemController.Instance.UseAsForegroundObject( this.fightBuilder.enemyBattleshipTopViz.gameObject, false, false );
			this.fightBuilder.enemyBattleshipTopViz = null;
			this.fightBuilder.CleanBattleshipStateUIs();
			
			if(GameState.CurrentRunState.IsLastSystemOfRun) //If we have the outcome from a boss fight, display it directly
			{
				// On the last system no panel is shown: the acknowledgement runs at once with an
				// empty FightVictory result.
				OnOutcomeAcknowledgedButtonClick(new OutcomeResult(OutcomeContext.FightVictory));
			}
			else
			{
				displayedResult = GameState.CurrentRunState.GetPostFightResults();
				// Stolen scrap is added after the results are fetched but before Init, so the
				// panel shows it.
				this.UpdateOutcomeFromFightSituation();
				
				// Subscribed before Init so that the acknowledgement from the panel reaches this
				// controller.
				CommandCenterController.Instance.OutcomeResultUI.OnOutcomeAcknowledged += this.OnOutcomeAcknowledgedButtonClick;
				CommandCenterController.Instance.OutcomeResultUI.Init(outcomeResult, this.outcomeResult.OutcomeResultContext, displayedResult );
			}

			// Cleared on both branches.
			GameState.PlayerState.CurrentFightDescriptor = null;
			
			//Calcul pour les stats de fin de partie
			GameState.CurrentSaveState.fightWonCount++;
			GameState.CurrentRunState.fightWonCount++;
		}

		//===============================================================================
		private void UpdateOutcomeFromFightSituation()
		{
			// stolenScrapForPlayer is fractional and rounded up, so 2.1 becomes 3 ScrapStolen.
			if (Battlefield.stolenScrapForPlayer != 0)
			{
				//Steal scrap
				this.outcomeResult.Add(OutcomeItemType.ScrapStolen, Mathf.CeilToInt(Battlefield.stolenScrapForPlayer));
			}
		}

		//===============================================================================
		public void ShowDefeatDialog()
		{
			hasWon = false;

			// A defeat carries an empty result; hasWon false makes the acknowledgement go to
			// DefeatAcknowledged.
			var result = new OutcomeResult(OutcomeContext.FightDefeat);
			CommandCenterController.Instance.OutcomeResultUI.Init(result, OutcomeContext.FightDefeat);
			CommandCenterController.Instance.OutcomeResultUI.OnOutcomeAcknowledged += this.OnOutcomeAcknowledgedButtonClick;

			GameState.PlayerState.CurrentFightDescriptor = null;
		}

		//===============================================================================
		public void OnOutcomeAcknowledgedButtonClick( OutcomeResult _result )
		{
			//Disable responding to clicks.
			CommandCenterController.Instance.OutcomeResultUI.OnOutcomeAcknowledged -= this.OnOutcomeAcknowledgedButtonClick;

			//Marque le boss de sector4 comme vaincu
			if (!RootScene.GameInConfinedMode)
			{
				// Counted only outside confined mode and only in the run's last system.
				if (GameState.CurrentRunState.IsLastSystemOfRun)
				{
					GameState.CurrentRunState.sector4BossKilledCount++;
				}
			}

			if (hasWon)
			{
				this.VictoryAcknowledged();
			}
			else
			{
				this.DefeatAcknowledged();
			}
		}
		
		//===============================================================================
		private void VictoryAcknowledged()
		{
			// A surrendered enemy does not explode.
			if (!this.VictoryFromSurrender)
			{
				// explosion 
				StellarSystemController.Instance.BattleshipVisual.Die();
			}

			// reset couleur de réparation
			GameState.PlayerState.Battleship.BattleshipLife.RepairDamagedHullPart();

			// In confined mode the fight is hidden through the state machine; otherwise the
			// command center switches to system view and the root scene leaves the fight for
			// exploration.
			if (RootScene.GameInConfinedMode)
			{
				this.StartHidding();
			}
			else
			{
				CommandCenterController.Instance.SetSystemViewMode();
				RootScene.TriggerEvent("fightExitToExploration");
			}
		}
		
		//===============================================================================
		private void DefeatAcknowledged()
		{
			// Defeat is passed to the state machine as an event.
			SceneHolder.TriggerEvent( this, "defeatAcknowledged");
		}

		//===============================================================================
		protected override void OnDestroy()
		{
			// The sequence is killed with no completion, so its callbacks do not run after this
			// controller is gone.
			this.CleanCameraTransitionSequence();

			if ( Battlefield.HasInstance )
			{
				Battlefield.Instance.OnEnemySurrenderProposal -= this.ShowSurrenderDialog;
			}

			// Cleared only when it still points to this instance, so a newer controller is not
			// unregistered.
			if ( FightController.singleInstance == this )
			{
				FightController.singleInstance = null;
			}

			base.OnDestroy();
		}

		#endregion

		#region [FsmListener]

		//===============================================================================
		[FsmListenerMethod("Init", FsmListenerPhase.OnEntered)]
		private void OnInitEntered(FsmListenerPhase _phase, string _state, string _fromState)
		{
			// In confined mode the current point is marked as a threat and the system and command
			// center are put into fight mode. Otherwise the scene hides at once and reports
			// "hidding-ended" straight away.
			if (RootScene.GameInConfinedMode)
			{
				GameState.PlayerState.CurrentPOI.SetPotentialThreat(true);
				StellarSystemController.Instance.InitSystemFromCurrentSystem(true);
				CommandCenterController.Instance.SetFightMode();
			}
			else
			{
				this.InstantHide();
				SceneHolder.TriggerEvent(this, "hidding-ended");
			}
		}
		
		//===============================================================================
		[FsmListenerMethod("FightSetup", FsmListenerPhase.OnEntered)]
		private void OnFightSetupEntered( FsmListenerPhase _phase, string _state, string _fromState )
		{
			// The fight is built before the pre-fight state is saved.
			this.SetupNewFight();
			
			StellarSystemController.Instance.HideFrontObject();
			GameState.CurrentRunState.SavePreFightState();
		}

		//===============================================================================
		[FsmListenerMethod("Showing", FsmListenerPhase.OnEntered)]
		private void OnShowingEntered( FsmListenerPhase _phase, string _state, string _fromState )
		{
			//Si fight ya été show, on saute tout
			if ( this.displayableHandle.IsShown )
			{
				// Already shown, so the state ends at once.
				OnShownCb( displayableHandle );
			}
			else
			{
				// Subscribed before the animation starts so that the OnShown event is not missed;
				// an animation already under way is not restarted.
				this.displayableHandle.OnShown += OnShownCb;

				// On crée l'animation
				if ( !this.displayableHandle.IsShowing )
				{
					this.StartShowingFromFsm();
				}
			}
		}

		//===============================================================================
		private void OnShownCb( AbstractDisplayableHandle _handle )
		{
			this.displayableHandle.OnShown -= OnShownCb;

			// Lets the state machine leave Showing once the aggregated handle reports shown.
			SceneHolder.TriggerEvent( this, "showing-ended" );
		}

		//===============================================================================
		[FsmListenerMethod("Tutorial", FsmListenerPhase.OnEntered)]
		private void OnTutorialEntered( FsmListenerPhase _phase, string _state, string _fromState )
		{
			// Without a tutorial controller, neither the tutorial chain nor "tutorial-ended" runs.
			if (TutorialController.Instance != null)
			{
				// Before the first win of the run the chain is officer_deploy, squadron_deploy,
				// weapon_deploy, pause; after that only squadron_strong_against runs. Each step
				// goes straight to the next callback when TryStartTutorial returns false, so
				// skipped tutorials still move the chain on.
				if (GameState.CurrentRunState.fightWonCount == 0)
				{
					TutorialController.Instance.OnTutorialEnded += OnOfficerTutorialEndedCb;

					// The battlefield UI elements are shown only when the tutorial actually
					// starts.
					if (!TutorialController.TryStartTutorial(TutorialKey.officer_deploy, _notify: false)) OnOfficerTutorialEndedCb(TutorialKey.officer_deploy);
					else BattlefieldUI.Instance.ShowUIElements();
				}
				else
				{
					TutorialController.Instance.OnTutorialEnded += OnAllTutorialEndedCb;

					if (!TutorialController.TryStartTutorial(TutorialKey.squadron_strong_against, _notify: false))
					{
						OnAllTutorialEndedCb(TutorialKey.squadron_strong_against);
					}
					else BattlefieldUI.Instance.ShowUIElements();
				}
			}
		}

		//===============================================================================
		private void OnOfficerTutorialEndedCb(TutorialKey _key)
		{
			if (TutorialController.Instance != null)
			{
				TutorialController.Instance.OnTutorialEnded -= OnOfficerTutorialEndedCb;
				// Each link removes itself and adds the next handler before starting its tutorial,
				// so the next end event reaches the next step.
				TutorialController.Instance.OnTutorialEnded += OnSquadronTutorialEndedCb;

				if (!TutorialController.TryStartTutorial(TutorialKey.squadron_deploy, _notify: false)) OnSquadronTutorialEndedCb(TutorialKey.squadron_deploy);
			}
		}

		//===============================================================================
		private void OnSquadronTutorialEndedCb(TutorialKey _key)
		{
			if (TutorialController.Instance != null)
			{
				TutorialController.Instance.OnTutorialEnded -= OnSquadronTutorialEndedCb;
				TutorialController.Instance.OnTutorialEnded += OnWeaponTutorialEndedCb;

				if (!TutorialController.TryStartTutorial(TutorialKey.weapon_deploy, _notify: false)) OnWeaponTutorialEndedCb(TutorialKey.weapon_deploy);
			}
		}
		
		//===============================================================================
		private void OnWeaponTutorialEndedCb(TutorialKey _key)
		{
			TutorialController.Instance.OnTutorialEnded -= OnWeaponTutorialEndedCb;
			// Last link: the pause tutorial leads to OnAllTutorialEndedCb.
			TutorialController.Instance.OnTutorialEnded += OnAllTutorialEndedCb;

			if (!TutorialController.TryStartTutorial(TutorialKey.pause, _notify: false)) OnAllTutorialEndedCb(TutorialKey.pause);
		}

		//===============================================================================
		private void OnAllTutorialEndedCb(TutorialKey _key)
		{
			if (TutorialController.Instance != null)
			{
				TutorialController.Instance.OnTutorialEnded -= OnAllTutorialEndedCb;
			}

			// Sent even when the tutorial controller is gone, so the state machine always leaves
			// Tutorial.
			SceneHolder.TriggerEvent(this, "tutorial-ended");
		}

		//===============================================================================
		[FsmListenerMethod("Fight", FsmListenerPhase.OnEntered)]
		private void OnFightEntered( FsmListenerPhase _phase, string _state, string _fromState )
		{
			// The player controller gets the weapon, destination, path and hex gabarit UIs, then
			// the battlefield is set to InProgress.
			PlayerController.Instance.InitPlayerControllerForFight( this.battleshipWeaponGabarit, this.battleshipDesinationWeaponGabarit, this.hexPathUI, this.hexGabaritUI );
			Battlefield.ChangeState( Battlefield.FightState.InProgress );

			BattlefieldUI.Instance.ShowUIElements();
		}

		//===============================================================================
		[FsmListenerMethod("Hidding", FsmListenerPhase.OnEntered)]
		private void OnHiddingEntered( FsmListenerPhase _phase, string _state, string _fromState )
		{
			// Subscribed before hiding starts; OnHiddenCb removes itself and reports
			// "hidding-ended".
			this.displayableHandle.OnHidden += OnHiddenCb;

			this.StartHidingFromFsm();
		}

		//===============================================================================
		private void OnHiddenCb( AbstractDisplayableHandle _handle )
		{
			displayableHandle.OnHidden -= OnHiddenCb;
			SceneHolder.TriggerEvent( this, "hidding-ended" );
		}

		//===============================================================================
		[FsmListenerMethod("Victory", FsmListenerPhase.OnEntered)]
		private void OnVictoryEntered( FsmListenerPhase _phase, string _state, string _fromState )
		{
			// Player input state is reset before the results are shown.
			PlayerController.Instance.FightRelatedReset();

			this.ShowVictoryDialog();
		}
		
		//===============================================================================
		[FsmListenerMethod("ShowDefeatDialog", FsmListenerPhase.OnEntered)]
		private void OnShowDefeatDialogEntered( FsmListenerPhase _phase, string _state, string _fromState )
		{
			PlayerController.Instance.FightRelatedReset();

			// The player controller is reset and "defeatAcknowledged" is sent to the state machine
			// at once.
			SceneHolder.TriggerEvent(this, "defeatAcknowledged");
		}
		

		#endregion

		#region [Static methods]

		//===============================================================================
		private static void AssertPresence()
		{
			// Unity assertion, called by GetBattlefieldPlane, GetFightPosition, GetWorldPosition,
			// GetFightRotation and GetWorldRotation.
			Assert.IsNotNull( FightController.singleInstance, "A FightController instance must exist" );
		}

		//===============================================================================
		public static Vector3 GetBattlefieldUp()
		{
			// Battlefield axes come from this transform: up is local -Z, forward is local +Y and
			// right is local +X, so the battlefield lies in the local XY plane. With identity
			// rotation, up is (0,0,-1) and forward is (0,1,0).
			return -FightController.singleInstance.transform.forward;
		}

		//===============================================================================
		public static Vector3 GetBattlefieldForward()
		{
			return FightController.singleInstance.transform.up;
		}

		//===============================================================================
		public static Vector3 GetBattlefieldLeft()
		{
			return -FightController.GetBattlefieldRight();
		}

		//===============================================================================
		public static Vector3 GetBattlefieldRight()
		{
			return FightController.singleInstance.transform.right;
		}

		//===============================================================================
		public static Plane GetBattlefieldPlane()
		{
			AssertPresence();
			// Plane with the battlefield up as its normal, passing through the controller's
			// position.
			return new Plane( GetBattlefieldUp(), FightController.singleInstance.transform.position );
		}

		//===============================================================================
		public static Quaternion GetBattlefieldWorldRotation()
		{
			// Taken from the BattlefieldUI transform, not from this controller.
			return BattlefieldUI.Instance.transform.rotation;
		}

		//===============================================================================
		public static Vector3 GetFightPosition( Vector3 _worldPosition )
		{
			AssertPresence();
			// Fight space is this controller's local space, scale included. Example: with the
			// controller at (10,0,0), no rotation and scale 1, world (12,3,0) gives fight (2,3,0).
			return FightController.singleInstance.transform.InverseTransformPoint( _worldPosition );
		}

		//===============================================================================
		public static Vector3 GetFightPosition( float _worldX, float _worldY, float _worldZ = 0 )
		{
			// z defaults to 0, so two-coordinate points lie on the battlefield plane.
			return GetFightPosition( new Vector3( _worldX, _worldY, _worldZ ) );
		}

		//===============================================================================
		public static Vector3 GetWorldPosition( Vector3 _fightPosition )
		{
			AssertPresence();
			// Inverse of GetFightPosition: fight (2,3,0) becomes world (12,3,0) in the example
			// above.
			return FightController.singleInstance.transform.TransformPoint( _fightPosition );
		}

		//===============================================================================
		public static Vector3 GetWorldPosition( float _fightX, float _fightY, float _fightZ = 0 )
		{
			return GetWorldPosition( new Vector3( _fightX, _fightY, _fightZ ) );
		}

		//===============================================================================
		public static Quaternion GetFightRotation( Quaternion _worldRotation )
		{
			AssertPresence();
			// Rotation only, with no scale: the controller's rotation is removed from the world
			// rotation.
			return Quaternion.Inverse( FightController.singleInstance.transform.rotation ) * _worldRotation;
		}

		//===============================================================================
		public static Quaternion GetFightRotation( Vector3 _eulerWorldRotation )
		{
			return GetFightRotation( Quaternion.Euler( _eulerWorldRotation ) );
		}

		//===============================================================================
		public static Quaternion GetFightRotation( float _eulerWorldX, float _eulerWorldY, float _eulerWorldZ )
		{
			return GetFightRotation( Quaternion.Euler( _eulerWorldX, _eulerWorldY, _eulerWorldZ ) );
		}

		//===============================================================================
		public static Quaternion GetWorldRotation( Quaternion _fightRotation )
		{
			AssertPresence();
			// Inverse of GetFightRotation: the controller's rotation is applied to the fight
			// rotation.
			return FightController.singleInstance.transform.rotation * _fightRotation;
		}

		//===============================================================================
		public static Quaternion GetWorldRotation( Vector3 _eulerFightRotation )
		{
			return GetWorldRotation( Quaternion.Euler( _eulerFightRotation ) );
		}

		//===============================================================================
		public static Quaternion GetWorldRotation( float _eulerFightX, float _eulerFightY, float _eulerFightZ )
		{
			return GetWorldRotation( Quaternion.Euler( _eulerFightX, _eulerFightY, _eulerFightZ ) );
		}

		#endregion
	}
}

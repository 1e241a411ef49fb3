/*
 * Connects the fight simulation to the scene. It subscribes to battlefield events, spawns visuals
 * and UI for grid objects, projectiles, effects and dangers, and keeps those instances in lists so
 * later events can find and drop them. It also advances the simulation every frame.
 * InitBeforeFightBuilt must run before any object is created so that creation callbacks are
 * attached, and InitAfterFightBuilt hooks the two battleships once they exist. Update reads pause
 * and fast-forward input when allowed and ticks the battlefield until a victory or defeat handler
 * sets fightEnded. OnDestroy detaches handlers, clears the battlefield and restores the time
 * scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using CryingSuns.Tools;
using UnityEngine.Assertions;
using CryingSuns.UI;
using CryingSuns.UITools;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Linq;
using CryingSuns.Tools.Audio;
using CryingSuns.Tutorial;
using DG.Tweening;
using CryingSuns.PlayerStatus;
using CryingSuns.Events;
using CryingSuns.Fight.AI;

namespace CryingSuns.Fight
{

	public class BattlefieldUI : MonoBehaviour
	{
		/// <summary>
		/// One viz per squadron, added in OnHcoCreatedCb and removed in OnHcoRemovedCb; squadrons
		/// never enter hcoVizList.
		/// </summary>
		private List<HcoSquadronViz> squadronVizList = new List<HcoSquadronViz>();
		private List<HcoViz>		 hcoVizList	     = new List<HcoViz>();
		/// <summary>
		/// Reused buffer returned by HoveredHcoViz, so no new list is allocated per read.
		/// </summary>
		private List<HcoViz>		 hoveredHcoViz	 = new List<HcoViz>();
		/// <summary>
		/// Rebuilt on every read and returns the same list instance, so a list a caller kept from
		/// an earlier read changes under it. Battleship parts are left out; their hover goes to the
		/// battleship state through OnHcoBattlehipPartHoveredChangeCB.
		/// </summary>
		public List<HcoViz> HoveredHcoViz
		{
			get
			{
				this.hoveredHcoViz.Clear();
				foreach(var vizItem in this.hcoVizList)
				{
					if(vizItem.Hco != null && !(vizItem.Hco is HcoBattleshipPart) && vizItem.Hco.Hovered)
					{
						this.hoveredHcoViz.Add(vizItem);
					}
				}
				return this.hoveredHcoViz;
			}
		}
		private List<HcoSquadronShipViz> selectedAndHoveredSquadronShipViz = new List<HcoSquadronShipViz>();
		/// <summary>
		/// Collects every ship viz of each squadron that is hovered or selected; the Contains check
		/// keeps a ship from being listed twice.
		/// </summary>
		public List<HcoSquadronShipViz> SelectedAndHoveredSquadronShipViz
		{
			get
			{
				this.selectedAndHoveredSquadronShipViz.Clear();
				foreach(var squadronViz in this.squadronVizList)
				{
					if(squadronViz.Squadron.Hovered || ((ISelectable)squadronViz.Squadron).Selected)
					{
						foreach(var squadronShipViz in squadronViz.squadronShipVizList)
						{
							if(!this.selectedAndHoveredSquadronShipViz.Contains(squadronShipViz))
							{
								this.selectedAndHoveredSquadronShipViz.Add(squadronShipViz);
							}
						}
					}
				}
				return this.selectedAndHoveredSquadronShipViz;
			}
		}
		private List<HcoSquadronShipViz> attackedSquadronShipViz	   = new List<HcoSquadronShipViz>();
		/// <summary>
		/// For each hovered or selected squadron that has a target, the ranged target is preferred
		/// over the engaged one. Targets that are not squadrons become null through the as cast and
		/// are skipped, as are targets being removed. Example: a selected squadron with both a
		/// ranged and an engaged target contributes only the ranged target's ships.
		/// </summary>
		public  List<HcoSquadronShipViz> AttackedSquadronShipViz
        {
            get
            {
				this.attackedSquadronShipViz.Clear();
                foreach (var squadronViz in this.squadronVizList)
                {
                    if (squadronViz.Squadron.Hovered || ((ISelectable)squadronViz.Squadron).Selected)
                    {
						if(squadronViz.Squadron.HasTarget())
						{
							HcoSquadron targetSquadron = null;
							if(squadronViz.Squadron.HasRangedTarget())
							{
								targetSquadron = squadronViz.Squadron.CurrentRangedTarget as HcoSquadron;
							}
							else
							{
								targetSquadron = squadronViz.Squadron.EngagedTargetHco as HcoSquadron;
							}
							if(targetSquadron != null && targetSquadron.State != HcoState.beingRemoved)
							{
								HcoSquadronViz targetSquadronViz = this.GetSquadronVizFromSquadron(targetSquadron);
								if(targetSquadronViz != null)
								{
									foreach (var squadronShipViz in targetSquadronViz.squadronShipVizList)
									{
										if (!this.attackedSquadronShipViz.Contains(squadronShipViz))
										{
											this.attackedSquadronShipViz.Add(squadronShipViz);
										}
									}
								}
								else
								{
									// A target squadron without a viz trips the assertion, and its
									// ships are left out of the result.
									Assert.IsTrue(false, "Unable to find HcoSquadronViz from squadron " + targetSquadron);
								}
							}
						}
                    }
                }
                return this.attackedSquadronShipViz;
            }
		}
		/// <summary>
		/// Per-object UI parented under hcoUIHolder, while hcoUIHudList holds the HUD layer under
		/// hcoUIHudHolder; lookups return the first entry whose HexCellObject matches.
		/// </summary>
		private List<HcoUI> hcoUIList	    = new List<HcoUI>();
		private List<HcoUI> hcoUIHudList	= new List<HcoUI>();
		/// <summary>
		/// Filled by OnDockCreation and searched by GetDockUIFromDock.
		/// </summary>
		private List<DockUI> dockUIs        = new List<DockUI>();
		public List<DockUI> DockUIs
		{
			get
			{
				return this.dockUIs;
			}
		}

		/// <summary>
		/// Raised with the current Battlefield.IsPaused value on each battlefield speed change.
		/// </summary>
		public	UnityAction<bool>	    OnPauseStatusChanged;
		[SerializeField]
		private Transform		        hcoHolder;
		[SerializeField]
		private Transform		        hcoPlayerAppearingEffectPrefab;
		[SerializeField]
		private Transform		        hcoEnemyAppearingEffectPrefab;
		[SerializeField]
		private RectTransform	        hcoUIHolder;
		[SerializeField]
		private RectTransform	        hcoUIHudHolder;
		[SerializeField]
		private Transform		        incomingDangerHolder;
		[SerializeField]
		private Transform		        visualFxHolder;
		[SerializeField]
		private AIController	        aiController;
		[SerializeField]
		private UIGroupManager	        victoryCriticalWarning;
		[SerializeField]
		private Transform               notificationHolder;
		[SerializeField]
		private UnitInfoPopupUI	        enemyUnitInfoPopupUI;
		[SerializeField]
		private UnitInfoPopupUI	        playerUnitInfoPopupUI;
		[SerializeField]
		private GameObject		        teleportArrivalPrefab;
		[SerializeField]
		private GameObject		        teleportDepartPrefab;
		[SerializeField]
		private GameObject		        teleportTrailPrefab;
		[SerializeField]
		private FightSpeedController    fightSpeedController;
		[SerializeField]
		private CryingSuns.PlayerStatus.BattleshipStateUI enemyStateUI;
		[SerializeField]
		private List<NotificationItem>  notificationIcons;

		/// <summary>
		/// Show and hide state for this component; its target is set in Awake.
		/// </summary>
		public DisplayableHandle			displayableHandle		= new DisplayableHandle();
		private BattleshipStateForFight		playerBattleship;
		private BattleshipStateForFight		enemyBattleship;
		/// <summary>
		/// Gates the per-frame simulation tick in Update; reset in InitBeforeFightBuilt and set by
		/// the victory and defeat handlers.
		/// </summary>
		private bool						fightEnded;

		/// <summary>
		/// Inspector row mapping a notification type to its icon; GetIconFromNotificationType takes
		/// the first matching row.
		/// </summary>
		[System.Serializable]
		public struct NotificationItem
        {
			public NotificationType notificationType; 
			public Sprite			icon;
        }

		/// <summary>
		/// The player's state UI lives on CommandCenterView, while the enemy's is serialized on
		/// this component.
		/// </summary>
		private CryingSuns.PlayerStatus.BattleshipStateUI PlayerStateUI
		{
			get
			{
				return CommandCenterView.Instance.PlayerBattleshipStateUI;
			}
		}
		private static BattlefieldUI  instance;
		/// <summary>
		/// Found lazily in the scene on first access and reset to null in OnDestroy, so the next
		/// fight scene finds its own instance.
		/// </summary>
		public static BattlefieldUI   Instance
		{
			get
			{
				if(instance == null)
				{
					instance = GameObject.FindObjectOfType<BattlefieldUI>();
				}
				return instance;
			}
		}

		void Awake()
		{
			this.displayableHandle.target = this;
		}

		/// <summary>
		/// End of chapter outranks a boss event on both outcomes. Example: a victory on a boss
		/// event that also ends the chapter selects the story victory track, not the boss one.
		/// </summary>
		WwiseEventLinkNames SelectAppropriateEndFightMusic(  bool _victory)
		{
            WwiseEventLinkNames endFightMusic = WwiseEventLinkNames.FightVictory;
            // The && short-circuits, so in confined mode the current point of interest is never
            // read.
            bool bossFight = !RootScene.GameInConfinedMode && GameState.PlayerState.CurrentPOI.EventDefinition.IsBossEvent;
			bool storyEnd = GameState.IsEndOfChapter;
            if(_victory)
            {
                if(storyEnd)
                {
                    endFightMusic = WwiseEventLinkNames.Mus_Battle_Boss_Story_Victory;
                }
				else if(bossFight)
                {
					endFightMusic = WwiseEventLinkNames.Mus_Battle_Boss_Victory;
				}
                else
                {
					endFightMusic = WwiseEventLinkNames.FightVictory;
				}
			}
            else
            {
                if(storyEnd)
                {
                    endFightMusic = WwiseEventLinkNames.Mus_Battle_Boss_Story_Defeat;
                }
                else if (bossFight)
                {
                    endFightMusic = WwiseEventLinkNames.Mus_Battle_Boss_Defeat;
                }
                else
                {
                    endFightMusic = WwiseEventLinkNames.FightDefeat;
                }
			}
            return endFightMusic;
		}

		/// <summary>
		/// Shows the movable unit popup for a hovered object that is visible or owned by the
		/// player. The popup is anchored to the squadron viz for squadrons, which have no HcoViz,
		/// and to the HcoViz otherwise. On unhover the popup hides only if it is linked to this
		/// object, so an un-hover from another object leaves the current popup in place.
		/// </summary>
		void OnHcoHoveredChangedCB(CryingSuns.Tools.IHoverable _hcoHoverable)
		{
			if(_hcoHoverable != null && _hcoHoverable.Hovered && _hcoHoverable is HexCellObject && (((_hcoHoverable as HexCellObject).IsVisible) || (_hcoHoverable as HexCellObject).Team == PlayerStatus.Team.player))
			{
				Transform objectTransform;
				if(_hcoHoverable is HcoSquadron)
				{
					objectTransform = this.GetSquadronVizFromSquadron(_hcoHoverable as HcoSquadron).transform;
				}
				else
				{
					objectTransform = this.GetHcoVizFromHco(_hcoHoverable as HexCellObject).transform;
				}
				if(CommandCenterView.Instance != null)
				{
					CommandCenterView.Instance.UnitInfoPopupUIMovable.Show(_hcoHoverable, objectTransform, FightController.ReferenceCamera);
				}
			}
			else
			{
				// Hide previous links to force relink to another hcoHoverable
				if(CommandCenterView.Instance != null && CommandCenterView.Instance.UnitInfoPopupUIMovable.IsLinkedTo(_hcoHoverable))
				{
					CommandCenterView.Instance.UnitInfoPopupUIMovable.Hide();
				}
			}
		}

		/// <summary>
		/// Subscribed only for battleship parts in OnHcoCreatedCb, which is what the as cast relies
		/// on. Player parts report room hover to the player ship; any other team goes to the enemy
		/// ship.
		/// </summary>
		void OnHcoBattlehipPartHoveredChangeCB(CryingSuns.Tools.IHoverable _hcoHoverable)
		{
			HcoBattleshipPart hcoBattleshipPart = _hcoHoverable as HcoBattleshipPart;
			if(hcoBattleshipPart.Team == CryingSuns.PlayerStatus.Team.player)
			{
				this.playerBattleship.BattleshipState.RoomHovered(hcoBattleshipPart.BattleshipRoom, _hcoHoverable.Hovered);
			}
			else
			{
				this.enemyBattleship.BattleshipState.RoomHovered(hcoBattleshipPart.BattleshipRoom, _hcoHoverable.Hovered);
			}
		}

		/// <summary>
		/// Undoes what OnHcoCreatedCb set up: event subscriptions and list entries. No GameObject
		/// is destroyed in this method.
		/// </summary>
		void OnHcoRemovedCb(IRemovableUpdatable _hcoRemovableUpdatable)
		{
			_hcoRemovableUpdatable.OnRemove -= OnHcoRemovedCb;
			// When no UI was created for the object, the lookup gives null and Remove finds
			// nothing to take out.
			HcoUI hcoUI = this.GetHcoUIFromHco(_hcoRemovableUpdatable as HexCellObject);
			this.hcoUIList.Remove(hcoUI);

			HcoUI hudHcoUI = this.GetHcoUIHudFromHco(_hcoRemovableUpdatable as HexCellObject);
			this.hcoUIHudList.Remove(hudHcoUI);

			(_hcoRemovableUpdatable as HexCellObject).OnTeleported -= OnHcoTeleportedCb;
			(_hcoRemovableUpdatable as HexCellObject).OnHoveredChanged -= OnHcoHoveredChangedCB;

			if (_hcoRemovableUpdatable is HcoSquadron)
			{
				HcoSquadronViz squadronViz = this.GetSquadronVizFromSquadron(_hcoRemovableUpdatable as HcoSquadron);
				squadronVizList.Remove(squadronViz);
			}
			else if(_hcoRemovableUpdatable is HcoBattleshipPart)
			{
				(_hcoRemovableUpdatable as HcoBattleshipPart).OnHoveredChanged -= OnHcoBattlehipPartHoveredChangeCB;
			}
			// Squadrons are never in hcoVizList, so for them this lookup gives null and the Remove
			// does nothing.
			HcoViz hcoViz = this.GetHcoVizFromHco(_hcoRemovableUpdatable as HexCellObject);
			hcoVizList.Remove(hcoViz);
		}

		/// <summary>
		/// Subscriptions are attached to every object first so that OnHcoRemovedCb can unwind them.
		/// Squadrons get a squadron viz built from their definition's formation and ship counts, a
		/// UI, an optional HUD, and an appearance effect plus deploy sound chosen by team. Other
		/// objects go through InstantiateHcoVizAndUi, and battleship parts also get the room-hover
		/// handler.
		/// </summary>
		public void OnHcoCreatedCb(HexCellObject _hco)
		{
			_hco.OnTeleported += OnHcoTeleportedCb;
			_hco.OnRemove += OnHcoRemovedCb;
			_hco.OnHoveredChanged += OnHcoHoveredChangedCB;

			if (_hco is HcoSquadron)
			{
				HcoSquadron hcoSquadron = _hco as HcoSquadron;
				HcoSquadronViz squadronViz	= GameConfig.Definitions.Prefabs.Instantiate<HcoSquadronViz>("SquadronVizPrefab", this.hcoHolder);
				var squadDefinition = hcoSquadron.Definition;
				squadronViz.Init( hcoSquadron, squadDefinition.Formation, squadDefinition.ShipCount, squadDefinition.MinAliveShipCount, squadDefinition.SquadronShipVizPrefab, this.hcoHolder);
				this.squadronVizList.Add(squadronViz);

				HcoUI hcoSquadronUI = GameObject.Instantiate(hcoSquadron.Definition.SquadronUIPrefab, this.hcoUIHolder);
				hcoSquadronUI.Init(_hco);
				this.hcoUIList.Add(hcoSquadronUI);

				// The HUD prefab is optional per squadron definition.
				if(hcoSquadron.Definition.SquadronUIHudPrefab != null)
				{
					HcoUI hcoSquadronUIHud = GameObject.Instantiate(hcoSquadron.Definition.SquadronUIHudPrefab, this.hcoUIHudHolder);
					hcoSquadronUIHud.Init(_hco);
					this.hcoUIHudList.Add(hcoSquadronUIHud);
				}

				var worldPosition = FightController.GetWorldPosition(hcoSquadron.Position);
				// Squadrons of any team other than enemy or player get no appearance effect and no
				// sound.
				if(_hco.Team == CryingSuns.PlayerStatus.Team.enemy)
				{
					GameObject.Instantiate(this.hcoEnemyAppearingEffectPrefab, worldPosition, Quaternion.identity, this.hcoHolder);
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Sfx_Fight_Squadron_Deploy_Enemy);
				}
				else if(_hco.Team == CryingSuns.PlayerStatus.Team.player)
				{
					GameObject.Instantiate(this.hcoPlayerAppearingEffectPrefab, worldPosition, Quaternion.identity, this.hcoHolder);
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Sfx_Fight_Squadron_Deploy_Player);
				}
			}
			else
			{
				this.InstantiateHcoVizAndUi(_hco);
				if(_hco is HcoBattleshipPart)
				{
					_hco.OnHoveredChanged += OnHcoBattlehipPartHoveredChangeCB;
				}
			}
		}

		/// <summary>
		/// Grid positions are converted to world space. Arrival and departure effects spawn at each
		/// end, and a trail is slid from start to end by MoveTrail.
		/// </summary>
		void OnHcoTeleportedCb(HexCellObject _hco, Vector3 _previousPosition)
		{
			var rotation	  = FightController.GetBattlefieldWorldRotation();
			var positionEnd   = FightController.GetWorldPosition(_hco.Position);
			var positionStart = FightController.GetWorldPosition(_previousPosition);
			GameObject.Instantiate(this.teleportArrivalPrefab, positionEnd, rotation, this.hcoHolder);
			GameObject.Instantiate(this.teleportDepartPrefab, positionStart, rotation, this.hcoHolder);

			GameObject goTeleportTrail = GameObject.Instantiate(this.teleportTrailPrefab, positionStart, rotation, this.hcoHolder);
			StartCoroutine(this.MoveTrail(goTeleportTrail, positionStart, positionEnd));
		}

		/// <summary>
		/// The speed is chosen so any distance takes about 0.15 seconds. Example: 3 units gives 20
		/// units per second, about 0.33 per frame at 60 fps, so roughly 9 frames. With zero
		/// distance the start already equals the end and the loop never runs.
		/// </summary>
		IEnumerator MoveTrail(GameObject _go, Vector3 _positionStart, Vector3 __positionEnd)
		{
			float timeToReachEnd = 0.15f;
			var speed	  = Vector3.Distance(_positionStart, __positionEnd) / timeToReachEnd;
			var finalPosition = _positionStart;
			// Stops once within 0.1 of the end; MoveTowards never overshoots, so the last step
			// lands on the end point.
			while(!finalPosition.EEqualsWithEpsilon(__positionEnd, 0.1f))
			{
				yield return new WaitForEndOfFrame();
				finalPosition = Vector3.MoveTowards(finalPosition, __positionEnd, speed * Time.deltaTime);
				_go.transform.position = finalPosition;
			}
		}

		
		#region Instantiation
		/// <summary>
		/// A world viz is made only when the type key is non-empty and the viz prefab id exists. UI
		/// and HUD are each created independently when their keys exist, so an object can have UI
		/// without a viz. Returns the viz or null.
		/// </summary>
		private HcoViz InstantiateHcoVizAndUi(HexCellObject _hco)
		{
			HcoViz hcoViz = null;
			if(!string.IsNullOrEmpty(_hco.HcoTypeKey))
			{
				if(GameConfig.Definitions.Prefabs.IdExists(_hco.HcoVizPrefabKey))
				{
					hcoViz = GameConfig.Definitions.Prefabs.Instantiate<HcoViz>(_hco.HcoVizPrefabKey, this.hcoHolder);
					hcoViz.AttachTo(_hco, false);
					this.hcoVizList.Add(hcoViz);
				}
				else
				{
					// A missing viz prefab trips the assertion, but UI creation below still
					// proceeds.
					Assert.IsTrue(false, "Unable to find Hco viz prefab with id: " + _hco.HcoVizPrefabKey);
				}
			}

			
			// Instantiate UI : string is empty if no UI
			string uiStringKey = _hco.HcoUIPrefabKey;

			if(GameConfig.Definitions.Prefabs.IdExists(uiStringKey))
			{
				HcoUI uiPrefabInstance = GameConfig.Definitions.Prefabs.Instantiate<HcoUI>(uiStringKey, this.hcoUIHolder);
				uiPrefabInstance.Init(_hco);
				this.hcoUIList.Add(uiPrefabInstance);
			}

			uiStringKey = _hco.HcoUIHudPrefabKey;

			if(GameConfig.Definitions.Prefabs.IdExists(uiStringKey))
			{
				HcoUI uiPrefabInstance = GameConfig.Definitions.Prefabs.Instantiate<HcoUI>(uiStringKey, this.hcoUIHudHolder);
				uiPrefabInstance.Init(_hco);
				this.hcoUIHudList.Add(uiPrefabInstance);
			}
			return hcoViz;
		}

		/// <summary>
		/// Projectiles from a squadron get a viz only when fired by its ranged weapon. Projectiles
		/// with no weapon origin, or from a source that is not a squadron, always get one.
		/// </summary>
		public void OnProjectileCreation(Projectile _projectile)
		{
			HcoSquadron squadron = (_projectile.WeaponOrigin != null) ? _projectile.WeaponOrigin.source as HcoSquadron : null;
			if(squadron == null || _projectile.WeaponOrigin == squadron.RangedWeapon)
			{
				ProjectileViz prefab = _projectile.Data.projectilePrefab;
				var worldPosition	 = FightController.GetWorldPosition(_projectile.Position);
				var worldRotation	 = FightController.GetBattlefieldWorldRotation();
				GameObject.Instantiate(prefab, worldPosition, worldRotation, this.hcoHolder).Init(_projectile);
			}
		}

		public void OnDockCreation(DockUI _dockUI)
        {
			this.dockUIs.Add(_dockUI);
        }
        #endregion

        #region Battle events
        /// <summary>
        /// Unlike victory, defeat does not hide the fight UI. It fades to black first and raises
        /// the scene's "defeat" event only when the fade completes.
        /// </summary>
        private void OnPlayerDefeatCb()
		{
			this.fightEnded = true;
			this.Clean();
			WwiseEventLinks.TriggerNamedLink(SelectAppropriateEndFightMusic(false));
		
			CommandCenterView.Instance.FadingImageEffect.FadeToBlack(4, delegate
			{
				SceneHolder.TriggerEvent(this.gameObject, "defeat");
			});
		}

		/// <summary>
		/// Raises the "victory" scene event immediately, with no fade.
		/// </summary>
		private void OnPlayerVictoryCb(bool _perfectVictory)
		{
			this.fightEnded = true;
			this.HideUIElements();
			this.Clean();
			WwiseEventLinks.TriggerNamedLink(this.SelectAppropriateEndFightMusic(true));
			SceneHolder.TriggerEvent(this.gameObject, "victory");
		}

		/// <summary>
		/// In confined mode the bug report handlers were never attached; removing an unattached
		/// delegate has no effect in C#.
		/// </summary>
		private void Clean()
		{
			// Stop AI
			this.aiController.StopThinking();
			
			// Deselect stuff
			if(PlayerController.Instance != null)
			{
				PlayerController.Instance.DeselectSelectable();
			}
			else
			{
				// This branch runs only when the instance is null, so the assertion reports the
				// missing controller.
				Assert.IsNotNull(PlayerController.Instance, "PlayerController instance was null !");
			}
			UserReportCSSpecifics.OnBugReportClosed -= OnBugReportClosedCb;
			UserReportCSSpecifics.OnBugReportOpened -= OnBugReportOpenedCb;
		}
		#endregion

		#region Scene Transitions
		/// <summary>
		/// Each holder is expected to be empty already. The children are destroyed anyway, so
		/// leftovers are still cleared in builds where Unity assertions are compiled out.
		/// </summary>
		private void DestroyBattlefieldElements()
		{
			Assert.IsTrue(this.hcoHolder.childCount == 0, "No Element should remain on the grid upon cleaning");
			HierarchyTools.DestroyChildren(this.hcoHolder);

			Assert.IsTrue(this.hcoUIHolder.childCount == 0, "No UI Element should remain on the grid upon cleaning");
			HierarchyTools.DestroyChildren(this.hcoUIHolder);

			Assert.IsTrue(this.hcoUIHudHolder.childCount == 0, "No UI Hud Element should remain on the grid upon cleaning");
			HierarchyTools.DestroyChildren(this.hcoUIHudHolder);
		}

		/// <summary>
		/// The warning shows only when the enemy is dead and the player has at least one critical
		/// effect; while the enemy lives it is hidden whatever the criticals. It is re-evaluated on
		/// enemy death and on each critical added or removed.
		/// </summary>
		private void UpdateCriticalWarning()
		{
			var playerHasCriticalMalus = this.playerBattleship.criticalEffects.Count > 0;
			// Hide(0f) removes the warning without a delay.
			if(!this.enemyBattleship.BattleshipState.BattleshipLife.IsAlive() & playerHasCriticalMalus)
			{
				this.victoryCriticalWarning.Show();
			}
			else
			{
				this.victoryCriticalWarning.Hide(0f);
			}
		}

		private void OnEnemyDiedCb(BattleshipStateForFight _battleshipStateForFight)
		{
			this.UpdateCriticalWarning();
		}

		private void OnPlayerCriticalChangedToPlayerCb(BattleshipStateForFight _battleshipStateForFight, CriticalEffect _criticalEffect)
        {
			this.UpdateCriticalWarning();
        }

		/// <summary>
		/// The int argument is not used; any hull part loss blips the zone around the whole enemy
		/// ship.
		/// </summary>
		private void OnEnemyHullPartDestroyedCb(BattleshipLife _life, int a)
		{
			this.BlipBattleshipExplosionZone(enemyBattleship);
		}

		private void OnPlayerHullPartDestroyedCb(BattleshipLife _life, int a)
		{
			this.BlipBattleshipExplosionZone(playerBattleship);
		}

		#endregion



		#region Init
		/// <summary>
		/// Clears leftovers and resets fightEnded, then subscribes before any object exists so that
		/// each creation reaches OnHcoCreatedCb. Bug report pausing is wired only outside confined
		/// mode.
		/// </summary>
		public void InitBeforeFightBuilt()
		{
			this.DestroyBattlefieldElements();
			this.fightEnded = false;

			Battlefield.Instance.OnPlayerDefeat					+= OnPlayerDefeatCb;
			Battlefield.Instance.OnPlayerVictory				+= OnPlayerVictoryCb;
			Battlefield.Instance.OnHcoCreated					+= OnHcoCreatedCb;
			Battlefield.Instance.OnProjectileCreated			+= OnProjectileCreation;

			if(RootScene.GameInConfinedMode == false)
			{
				UserReportCSSpecifics.OnBugReportClosed += OnBugReportClosedCb;
				UserReportCSSpecifics.OnBugReportOpened += OnBugReportOpenedCb;
			}

			// If no player popup was assigned, any UnitInfoPopupUI in the scene other than the
			// enemy one is taken; with several candidates, the last one found wins.
			if(this.playerUnitInfoPopupUI == null)
			{
				var popupUIs = GameObject.FindObjectsOfType<UnitInfoPopupUI>();
				foreach(var popUpItem in popupUIs)
				{
					if(popUpItem != this.enemyUnitInfoPopupUI)
					{
						this.playerUnitInfoPopupUI = popUpItem;
					}
				}
			}

			this.enemyUnitInfoPopupUI.InstantHide();
			this.playerUnitInfoPopupUI.InstantHide();
			Battlefield.Instance.OnSpeedChanged += OnBattlefieldSpeedChangedCb;
			Battlefield.Instance.OnEffectRequired += OnEffectRequiredCb;
			Battlefield.Instance.OnDisapearingTextRequired += OnDisapearingTextRequiredCb;
			Battlefield.Instance.OnDisapearingTextAndIconRequired += OnDisapearingTextAndIconRequiredCb;
			Battlefield.Instance.OnNotificationRequired += OnNotificationRequiredCb;
		}

		/// <summary>
		/// Spawns the effect under visualFxHolder at the converted world position with the
		/// battlefield rotation. An unknown id trips the assertion and spawns nothing.
		/// </summary>
		void OnEffectRequiredCb(string _effectId, Vector3 _effectPosition)
        {
			if(GameConfig.Definitions.Prefabs.IdExists(_effectId))
            {
				Transform effectPrefabInstance = GameConfig.Definitions.Prefabs.Instantiate<Transform>(_effectId, this.visualFxHolder, FightController.GetWorldPosition(_effectPosition));
				effectPrefabInstance.rotation = FightController.GetBattlefieldWorldRotation();
			}
			else
            {
				UnityEngine.Assertions.Assert.IsTrue(false, "Battlefield effect " + _effectId + " not found in prefab database");
            }
        }

		void OnDisapearingTextRequiredCb(Vector3 _position, string _textToDisplay, FeedbackColorType _feedbackColorType)
        {
			this.ShowDisapearingText(_position, _textToDisplay, _feedbackColorType);
        }

		void OnDisapearingTextAndIconRequiredCb(Vector3 _position, string _textToDisplay, Sprite _icon, FeedbackColorType _feedbackColorType)
		{
			this.ShowDisapearingTextAndIcon(_position, _textToDisplay, _icon, _feedbackColorType);
		}

		void OnNotificationRequiredCb(NotificationType _notificationType)
		{
			this.ShowNotifiaction(_notificationType, this.GetIconFromNotificationType(_notificationType));
		}

		/// <summary>
		/// Returns null when no row matches; the notification is still shown, with a null icon.
		/// </summary>
		Sprite GetIconFromNotificationType(NotificationType _notificationType)
        {
			foreach(var notificationItem in this.notificationIcons)
            {
				if(notificationItem.notificationType == _notificationType)
                {
					return notificationItem.icon;
                }
            }
			return null;
        }

		/// <summary>
		/// While true, CanChangeSpeed refuses speed input.
		/// </summary>
		bool bugReportIsOpen = false;

		/// <summary>
		/// The flag is set before pausing, so the pause keys in Update cannot resume the fight
		/// while the report is open.
		/// </summary>
		void OnBugReportOpenedCb()
        {
			this.bugReportIsOpen = true;
			Battlefield.Pause();
		}

		void OnBugReportClosedCb()
        {
			this.bugReportIsOpen = false;
			Battlefield.Pause();
		}
		/// <summary>
		/// Must run after the battlefield has built both battleships, since their events are
		/// subscribed here. An environment is optional, and incoming dangers are hooked only when
		/// one exists.
		/// </summary>
		public void InitAfterFightBuilt()
		{
			this.playerBattleship = Battlefield.Instance.PlayerBattleship;
			this.enemyBattleship  = Battlefield.Instance.EnemyBattleship;

			this.enemyBattleship.OnDefeated											+= OnEnemyDiedCb;
			this.enemyBattleship.BattleshipState.BattleshipLife.OnHullPartDestroyed	+= OnEnemyHullPartDestroyedCb;
			this.playerBattleship.BattleshipState.BattleshipLife.OnHullPartDestroyed += OnPlayerHullPartDestroyedCb;

			this.playerBattleship.OnCriticalAdded					+= OnPlayerCriticalChangedToPlayerCb;
			this.playerBattleship.OnCriticalRemoved					+= OnPlayerCriticalChangedToPlayerCb;

			if(Battlefield.Instance.CurrentEnvironment != null)
			{
				Battlefield.Instance.CurrentEnvironment.OnIncomingDangerCreated += OnIncomingDangerCreatedCb;
			}
		}

		/// <summary>
		/// Gathers the unique cells around every part's main cell, out to the configured
		/// HullDestructionRepelReach. Each cell then blips half-transparent white for 0.15 seconds,
		/// delayed 0.15 seconds per step from the nearest part, so the flash spreads outward.
		/// Example: a cell two steps from the nearest part starts at 0.30 seconds.
		/// </summary>
		private void BlipBattleshipExplosionZone(BattleshipStateForFight _bff)
		{
			if(Battlefield.HasInstance)
			{
				// Chose cells area
				HexCellGroup neighbourCells = new HexCellGroup();
				List<HexCell> affectedCells = PoolList<HexCell>.Reserve();
				foreach(var battleShipPart in _bff.BattleshipParts)
				{
					battleShipPart.MainCell.DoOnNeighbors(	delegate(HexCell _cell)
					{
						neighbourCells.AddUnique(_cell);
						return true;
					}, 1, GameConfig.Configuration.FightConfiguration.HullDestructionRepelReach);
				}

				// Compute create cells viz
				foreach(var neigCell in neighbourCells)
				{
					// The delay uses the distance to the closest part, not to the part whose
					// neighborhood added the cell.
					var minDistFromOrigins = int.MaxValue;
					foreach(var battleShipPart in _bff.BattleshipParts)
					{
						var dist = battleShipPart.MainCell.Distance(neigCell);
						if(dist < minDistFromOrigins)
						{
							minDistFromOrigins = dist;
						}
					}
					var hexCellUI = HexGridUI.Instance.GetCellUIFromCell(neigCell);
					hexCellUI.Blip(Color.white.EWithAlpha(0.5f), 0.15f).SetDelay(minDistFromOrigins * 0.15f);
				}
				PoolList<HexCell>.Free(affectedCells);
			}
		}

		private void HideUIElements()
		{
			this.fightSpeedController.Hide();
			this.playerUnitInfoPopupUI.Hide();
			this.enemyUnitInfoPopupUI.Hide();
			CommandCenterView.Instance.AuxiliarySystemsListUI.Hide();
			PlayerStateUI.Hide();
			this.enemyStateUI.Hide();
		}

		/// <summary>
		/// The player state UI is refreshed through CommandCenterController rather than shown
		/// directly, unlike the enemy one.
		/// </summary>
		public void ShowUIElements()
		{
			this.fightSpeedController.Show();
			CommandCenterView.Instance.AuxiliarySystemsListUI.SetInFightMode();
			CommandCenterController.Instance.RefreshPlayerBattleshipStateUIAndResources();
			this.enemyStateUI.Show();
		}

		/// <summary>
		/// Detaches battleship, bug report and battlefield handlers, then clears the battlefield
		/// and restores the base time scale. The null instance lets the next scene look up its own
		/// component.
		/// </summary>
		void OnDestroy()
		{
			if(this.enemyBattleship != null) // This object is destroyed before the battlefield
			{
				this.enemyBattleship.OnDefeated -= OnEnemyDiedCb;
			}
			if(this.playerBattleship != null) // This object is destroyed before the battlefield
			{
				this.playerBattleship.OnCriticalAdded -= OnPlayerCriticalChangedToPlayerCb;
				this.playerBattleship.OnCriticalRemoved -= OnPlayerCriticalChangedToPlayerCb;
			}

			if(RootScene.GameInConfinedMode == false)
			{
				UserReportCSSpecifics.OnBugReportClosed -= OnBugReportClosedCb;
				UserReportCSSpecifics.OnBugReportOpened -= OnBugReportOpenedCb;
			}

			if (Battlefield.HasInstance)
			{
				Battlefield.Instance.OnHcoCreated -= OnHcoCreatedCb;
				Battlefield.Instance.OnProjectileCreated -= OnProjectileCreation;
				Battlefield.Instance.OnPlayerDefeat -= OnPlayerDefeatCb;
				Battlefield.Instance.OnPlayerVictory -= OnPlayerVictoryCb;
				Battlefield.Instance.OnDisapearingTextRequired -= OnDisapearingTextRequiredCb;
				Battlefield.Instance.OnDisapearingTextAndIconRequired -= OnDisapearingTextAndIconRequiredCb;
			}
			Battlefield.Clear();
			Time.timeScale	 = GameConfig.Configuration.BaseTimeScale;
			instance		 = null;
		}

		/// <summary>
		/// Dangers without a viz prefab are tracked by the environment but shown nothing here.
		/// </summary>
		public void OnIncomingDangerCreatedCb(IncomingDanger _incomingDanger, IncomingDangerViz _prefab)
        {
			if(_prefab != null)
			{
				GameObject.Instantiate(_prefab, this.incomingDangerHolder).AttachTo(_incomingDanger, false);
			}
        }
		#endregion

		#region Update & Input
		private void OnBattlefieldSpeedChangedCb()
		{
			if(this.OnPauseStatusChanged != null)
			{
				this.OnPauseStatusChanged(Battlefield.IsPaused);
			}
		}

		/// <summary>
		/// Speed input is allowed only while the fight is in progress and no tutorial, bug report,
		/// confirm panel or menu is open.
		/// </summary>
		public bool CanChangeSpeed()
		{
			return Battlefield.HasInstance 
			&& Battlefield.Instance.CurrentFightState == Battlefield.FightState.InProgress 
			&& (TutorialController.Instance == null || !TutorialController.Instance.TutorialIsVisible)
			&& this.bugReportIsOpen == false
			&& UI.ConfirmPanel.IsActive() == false
			&& RootScene.MenuIsOpen() == false;
		}

		/// <summary>
		/// Input is read only when CanChangeSpeed allows it, but the simulation ticks regardless
		/// until the fight ends. Space or Pause toggles pause. Holding the middle mouse button or S
		/// fast-forwards, and releasing it restores the previous speed.
		/// </summary>
		void Update()
		{

			if(this.CanChangeSpeed())
			{
				bool spaceKeyDown = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Pause);
				if(spaceKeyDown)
				{
					if(Battlefield.IsPaused)
					{
						Battlefield.SetNormalSpeed();
					}
					else
					{
						Battlefield.Pause();
					}
				}

				// Battlefield speed management
				int middleMouseButton = 2;
				bool fastForwardKeyDown = Input.GetMouseButtonDown(middleMouseButton) || Input.GetKeyDown(KeyCode.S);
				if(fastForwardKeyDown)
				{
					Battlefield.FastForward();
				}
				else
				{
					bool fastForwardKeyUp = Input.GetMouseButtonUp(middleMouseButton) || Input.GetKeyUp(KeyCode.S);
					if(fastForwardKeyUp)
					{
						// Restores only while the battlefield still reports fast forward, so a
						// speed set in between is left as is.
						if(Battlefield.IsFastForward)
						{
							Battlefield.RestorePreviousSpeed();
						}
					}
				}
			}

			// Update battlefield
			if(Battlefield.HasInstance && !this.fightEnded)
			{
				// Time.deltaTime is scaled by Time.timeScale, which OnDestroy resets to the
				// configured base value.
				Battlefield.Instance.Update(Time.deltaTime);
				this.TryStartUndeployTutorial();
			}
		}

		/// <summary>
		/// Checked every frame until the tutorial has been seen. It starts when any player squadron
		/// is undeploying, or is low on life, moving or idle, close to home within the deployment
		/// size, and isolated from enemies. The loop stops at the first squadron that qualifies.
		/// </summary>
		public void TryStartUndeployTutorial()
		{
			if(TutorialController.HasSeenTutorial(TutorialKey.squadron_undocking) == false)
			{
				bool canStartTuto = false;
				bool undeploying  = false;
				foreach(var dockItem in this.playerBattleship.SquadronDocks)
				{
					// Docks whose deployable is not a squadron yield null here and are skipped.
					var squadron = (dockItem.CurrentDeployable as DeployableSquadron)?.Squadron;
					if(squadron != null)
					{
						if(squadron.IsUnDeploying())
						{
							undeploying = true;
							break;
						}

						bool squadronAIIsmoving = (squadron.State == HcoState.moving || squadron.State == HcoState.idle);
						if(squadron.IsLowLife && squadronAIIsmoving)
						{
							int deploymentGabarit = this.playerBattleship.GetDeploymentGabaritSize();
							if(squadron.IsCloseToHome(deploymentGabarit)
							&& squadron.IsIsolatedFromEnemy(5, false))
							{
								canStartTuto = true;
								break;
							}
						}
					}
				}

				if(canStartTuto || undeploying)
				{
					TutorialController.TryStartTutorial(TutorialKey.squadron_undocking);
				}
			}
		}
		#endregion


        #region GaugeFeedbacks
        /// <summary>
        /// The world position is projected onto the HUD canvas and raised 40 canvas units, so the
        /// text appears above the object.
        /// </summary>
        public void ShowDisapearingText(Vector3 _position, string _message, FeedbackColorType _feedBackType)
        {
			GaugeFeedback.CreateFeedback(_message, this.GetCanvasPositionFacing(_position, this.hcoUIHudHolder.parent as RectTransform, new Vector2(0, 40)), _feedBackType, this.hcoUIHudHolder, null);
        }

		public void ShowDisapearingTextAndIcon(Vector3 _position, string _message,Sprite _icon,  FeedbackColorType _feedBackType)
		{
			GaugeFeedback.CreateFeedback(_message, this.GetCanvasPositionFacing(_position, this.hcoUIHudHolder.parent as RectTransform, new Vector2(0, 40)), _feedBackType, this.hcoUIHudHolder, _icon);
		}

		/// <summary>
		/// The notification holder is expected to be a RectTransform; its anchored position places
		/// the feedback.
		/// </summary>
		public void ShowNotifiaction(NotificationType _notificationType, Sprite _icon)
        {
			GaugeFeedback.CreateFeedbackNotification(_notificationType, (this.notificationHolder as RectTransform).anchoredPosition, this.notificationHolder, _icon);
		}

		/// <summary>
		/// Converts a grid position to world space and then to screen space with the fight camera;
		/// viewportPoint holds screen coordinates. It then maps that point into the parent
		/// rectangle's local space through the UI camera and adds the offset.
		/// </summary>
		Vector3 GetCanvasPositionFacing(Vector3 _position, RectTransform _parentCanvasTransform, Vector2 _uiOffset)
		{
			Vector3 viewportPoint = FightController.ReferenceCamera.WorldToScreenPoint(FightController.GetWorldPosition(_position));

			// This is extremely inefficient but we don't care because not called every frames
			Vector2 screenPositionRelativeToParent;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentCanvasTransform, viewportPoint, this.UICamera(), out screenPositionRelativeToParent);
			var modifiedPosition = screenPositionRelativeToParent + _uiOffset;
			return modifiedPosition;
		}

		/// <summary>
		/// Scans Unity's enabled cameras on every call for the tag "UICam"; returns null when none
		/// has it.
		/// </summary>
		protected Camera UICamera()
		{
			Camera cameraUI = null;
			UnityEngine.Camera.allCameras.ETryPickFirstWithCondition(out cameraUI, delegate(Camera _item)
			{
				return _item.tag == "UICam";
			});
			return cameraUI;
		}

        #endregion

        #region Getters
        /// <summary>
        /// Linear search for the first match; returns null when the dock has no UI.
        /// </summary>
        public DockUI GetDockUIFromDock(Dock _dock)
        {
			var targetDockUI = (DockUI)null;
			foreach (var dockUI in this.dockUIs)
			{
				if (dockUI.Dock == _dock)
				{
					targetDockUI = dockUI;
					break;
				}
			}
			return targetDockUI;
		}
		
		/// <summary>
		/// Linear search; returns null for a squadron whose viz was never created or has already
		/// been removed.
		/// </summary>
		public HcoSquadronViz GetSquadronVizFromSquadron(HcoSquadron _squadron)
		{
			HcoSquadronViz targetSquadronViz = null;
			foreach(var squadViz in this.squadronVizList)
			{
				if(squadViz.Squadron == _squadron)
				{
					targetSquadronViz = squadViz;
					break;
				}
			}
			return targetSquadronViz;
		}

		/// <summary>
		/// Squadrons are not in hcoVizList, so for them this always returns null.
		/// </summary>
		public HcoViz GetHcoVizFromHco(HexCellObject _hco)
		{
			HcoViz targetHcoViz = null;
			foreach(var item in this.hcoVizList)
			{
				if(item.Hco == _hco)
				{
					targetHcoViz = item;
					break;
				}
			}
			return targetHcoViz;
		}

		public HcoUI GetHcoUIFromHco(HexCellObject _hco)
		{
			HcoUI targetHcoUI = null;
			foreach(var hcoUI in this.hcoUIList)
			{
				if(hcoUI.HexCellObject == _hco)
				{
					targetHcoUI = hcoUI;
					break;
				}
			}
			return targetHcoUI;
		}

		/// <summary>
		/// Same search as GetHcoUIFromHco, over the HUD list.
		/// </summary>
		public HcoUI GetHcoUIHudFromHco(HexCellObject _hco)
		{
			HcoUI targetHcoUI = null;
			foreach(var hcoUI in this.hcoUIHudList)
			{
				if(hcoUI.HexCellObject == _hco)
				{
					targetHcoUI = hcoUI;
					break;
				}
			}
			return targetHcoUI;
		}
		#endregion

		#region Showing/Hiding

		/// <summary>
		/// Showing has no animation; it completes instantly.
		/// </summary>
		public void StartShowing()
		{
			this.InstantShow();
		}

		/// <summary>
		/// The handle's start and end are called back to back, with the holders activated in
		/// between by ShowingEnded.
		/// </summary>
		public void InstantShow()
		{
			this.displayableHandle.StartShowing();

			// End Showing
			this.ShowingEnded();
		}

		void ShowingEnded()
		{
			this.hcoHolder.gameObject.SetActive(true);
			this.hcoUIHolder.gameObject.SetActive(true);
			this.displayableHandle.EndShowing();
		}


		public void StartHiding()
		{
			this.InstantHide();

		}
		/// <summary>
		/// Only hcoHolder and hcoUIHolder are deactivated; the HUD holder stays active.
		/// </summary>
		public void InstantHide()
		{
			this.displayableHandle.StartHidding();

			// End Hide
			this.hcoHolder.gameObject.SetActive(false);
			this.hcoUIHolder.gameObject.SetActive(false);
			this.displayableHandle.EndHidding();
		}
		#endregion
	}
}

/*
 * Runs a single fight as one process-wide battlefield object. It owns the hex grid, the two
 * battleships, the seeded randomizers and a list of updatable objects that it advances each tick
 * while the fight is in progress. Every object added to that list is also indexed by its class
 * chain and team, so counts and lookups by type need no scan. Weapons, units and projectiles
 * report their creation and removal here, which keeps event hooks balanced and records recent
 * deaths. Each update tests whether the enemy may offer surrender, and a battleship's defeat ends
 * the fight, cleans up and clears the static instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;

using CryingSuns.PlayerStatus;
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tutorial;
using CryingSuns.Navigation;
using CryingSuns.UI;
using System.Collections.ObjectModel;

namespace CryingSuns.Fight
{
	public class Battlefield
	{
		/// <summary>
		/// Static, so these survive across battlefield instances; speedModeBeforeAcceleration is
		/// only written by FastForward and only read by RestorePreviousSpeed.
		/// </summary>
		private static FightSpeedModeType speedModeBeforeAcceleration = FightSpeedModeType.Pause;
		private static FightSpeedModeType currentSpeedMode = FightSpeedModeType.Pause;

		/// <summary>
		/// Static and reset to zero by CreateInstance for each new fight.
		/// </summary>
		public static float stolenScrapForPlayer;

		/// <summary>
		/// Backing field for HexGrid; null until SetGrid runs, and ResetGrid sets it back to null.
		/// </summary>
		private HexGrid hexGrid;

		private HexGrid simulationHexGrid;

		/// <summary>
		/// Drives the surrender roll in CanSurrender and the squadron rolls in CreateSquadron, so
		/// it must be set before either runs.
		/// </summary>
		public SeededRandomizer randomizer;

		public SeededRandomizer randomizerForAi;

		public const float TIME_SCALE_PLAY = 1.0f;
		public const float TIME_SCALE_PAUSE = 0.0f;
		/// <summary>
		/// These values are written to UnityEngine.Time.timeScale, which is global, so fast-forward
		/// runs the whole game clock three times faster.
		/// </summary>
		public const float TIME_SCALE_FASTFORWARD = 3.0f;

		public UnityAction OnSpeedChanged;
		public FightState CurrentFightState { get; private set; }
		/// <summary>
		/// Stays true after the fight has ended, since any state other than Init counts.
		/// </summary>
		public bool IsInitialized { get { return CurrentFightState != FightState.Init; } }

		public BattleshipStateForFight EnemyBattleship { get; private set; }
		public BattleshipStateForFight PlayerBattleship { get; private set; }
		public Environment CurrentEnvironment { get; private set; }
		/// <summary>
		/// Never returns null: with no grid set, it creates and keeps an empty 0 by 0 grid.
		/// </summary>
		public HexGrid HexGrid
		{
			get
			{
				if (hexGrid == null)
				{
					hexGrid = new HexGrid(0, 0, 1.0f);
				}
				return hexGrid;
			}
		}
		/// <summary>
		/// These read the static speed mode, so they answer even when no instance exists; the
		/// initial mode is Pause.
		/// </summary>
		public static bool IsPaused { get { return currentSpeedMode == FightSpeedModeType.Pause; } }
		public static bool IsPlayingNormalSpeed { get { return currentSpeedMode == FightSpeedModeType.Play; } }
		public static bool IsFastForward { get { return currentSpeedMode == FightSpeedModeType.FastForward; } }

		/// <summary>
		/// The constructor hooks this list's add and remove events to Add and Remove, so every
		/// object added here is also indexed in dictionaryLists.
		/// </summary>
		public UpdatableList updatables = new UpdatableList();
		public SquadronReinforcementManager squadronReinforcementManager = new SquadronReinforcementManager();
		/// <summary>
		/// Cleared by SetNormalSpeed and FastForward, never by Pause.
		/// </summary>
		public bool isDuringFirstPause = true;

		FightConfiguration fightConfigs = GameConfig.Configuration.FightConfiguration;

		private bool canSurrender = true;
		/// <summary>
		/// Rolled at most once per battlefield. The first read draws randomizer.Value and passes
		/// only if it is at or below SurrenderProbability, a command center exists and the current
		/// dialog, if any, allows surrender; later reads return the cached result. With a
		/// probability of 0.3, a draw of 0.25 passes and 0.4 fails for the rest of the fight.
		/// </summary>
		public bool CanSurrender
		{
			get
			{
				if (!canSurrenderChecked)
				{
					canSurrenderChecked = true;
					canSurrender = randomizer.Value <= fightConfigs.SurrenderProbability
						   && CommandCenterController.Instance != null && (CommandCenterController.Instance.DialogController.CurrentDialog == null || CommandCenterController.Instance.DialogController.CurrentDialog.CanSurrender);
				}
				return canSurrender;
			}
		}

		/// <summary>
		/// Replaces any current grid and returns it through the HexGrid getter.
		/// </summary>
		public HexGrid SetGrid(int _xCount, int _yCount, float _halfCellSize = 1.0f)
		{
			hexGrid = new HexGrid(_xCount, _yCount, _halfCellSize);
			return HexGrid;
		}

		public void ResetGrid()
		{
			hexGrid = null;
		}

		/// <summary>
		/// Record of a unit removed with no life left, stamped with battlefield Time and the Unity
		/// frame count so IsDeathTimeConstraintOk can test how recent it is.
		/// </summary>
		public struct DeadHco
		{
			public HexCellObject hexCellObject;
			public float timeOfDeath;
			public int frameOfDeath;

			public DeadHco(HexCellObject _hexCellObject, float _timeOfDeath, int _frameOfDeath)
			{
				this.hexCellObject = _hexCellObject;
				this.timeOfDeath = _timeOfDeath;
				this.frameOfDeath = _frameOfDeath;
			}
		}

		/// <summary>
		/// Filled by HcoRemoved in order of death, so index 0 holds the oldest entry; read by
		/// HasDeadHcoCandidate and consumed by GetLastHcoDeadWithin.
		/// </summary>
		List<DeadHco> lastPlayerDeadHcos = new List<DeadHco>();
		List<DeadHco> lastEnnemyDeadHcos = new List<DeadHco>();

		/// <summary>
		/// Index of all updatables: concrete class and each base class except object, then team,
		/// then list. Each item sits in its own team's list and in Team.all. Interface types are
		/// never keys, so queries by an interface find nothing.
		/// </summary>
		public Dictionary<Type, Dictionary<Team, List<IUpdatable>>> dictionaryLists = new Dictionary<Type, Dictionary<Team, List<IUpdatable>>>();

		/// <summary>
		/// Seeding each of the four teams with zero lets HcoRemoved increment the wrecked count
		/// without a missing-key check.
		/// </summary>
		public Battlefield()
		{
			playingTimeSinceFightStart = 0f;
			wreckedSquadrons = new Dictionary<Team, int>();
			wreckedSquadrons[Team.player] = 0;
			wreckedSquadrons[Team.enemy] = 0;
			wreckedSquadrons[Team.none] = 0;
			wreckedSquadrons[Team.all] = 0;
			isDuringFirstPause = true;
			canSurrenderChecked = false;
			canSurrender = true;

			updatables.OnUpdatableAdded += Add;
			updatables.OnUpdatableRemoved += Remove;
			updatables.NonNullObject = this;

			lastPlayerDeadHcos = new List<DeadHco>();
			lastEnnemyDeadHcos = new List<DeadHco>();

			ResetLastHcosDead(Team.player);
			ResetLastHcosDead(Team.enemy);

			// Update leaves updatables alone until some caller moves the state to InProgress.
			CurrentFightState = FightState.Init;

			squadronReinforcementManager.OnReinforcementArrived += OnReinforcementArrivedCb;

			if (TutorialController.Instance != null)
			{
				// Showing a tutorial pauses the fight; Clear removes this handler.
				TutorialController.Instance.OnTutorialShowing += OnTutorialShowingCb;
			}
		}

		private void OnTutorialShowingCb()
		{
			Pause();
		}

		private static Battlefield instance;
		public static Battlefield Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Replaces any previous instance outright; Clear is what detaches an old instance's
		/// handlers. In confined mode both randomizers come from seed -1, the AI one as a child of
		/// the main one.
		/// </summary>
		public static void CreateInstance()
		{
			instance = new Battlefield();
			stolenScrapForPlayer = 0f;

			if (RootScene.GameInConfinedMode)
			{
				instance.randomizer = new SeededRandomizer(-1);
				instance.randomizerForAi = instance.randomizer.CreateChild(-1);
			}
		}

		public static bool HasInstance { get { return instance != null; } }

		/// <summary>
		/// Divides by sin 60°, about 0.866, so an object speed of 1 gives about 1.155 grid units
		/// per second.
		/// </summary>
		public static float GetGridSpeedPerSec(float _objectSpeed)
		{
			float angleSinus = (float)Math.Sin(60 * Math.PI / 180.0);
			return _objectSpeed / angleSinus;
		}

		/// <summary>
		/// Battlefield clock: Update adds every delta to it in every fight state, and death records
		/// are stamped with it.
		/// </summary>
		public float Time { get; private set; }

		public void OnReinforcementArrivedCb(SquadronReinforcement _squadronReinforcement)
		{
			// Reinforcements always join the enemy battleship's team.
			CreateSquadrons(_squadronReinforcement.reinforcements, EnemyBattleship);
		}

		public void OnBattleshipDefeatedCb(BattleshipStateForFight _bsff)
		{
			// Either battleship's defeat re-checks both sides rather than relying on which one
			// fired.
			CheckEndOfFight();
		}

		/// <summary>
		/// Skips battleship parts and, unless the team is Team.all, units of other teams; the whole
		/// pass over updatables is repeated ten times.
		/// </summary>
		public void DestroyAllUnits(Team _team)
		{
			for (int i = 0; i < 10; i++)
			{
				foreach (IUpdatable updatable in updatables)
				{
					if (updatable is HexCellObject && !(updatable is HcoBattleshipPart))
					{
						var hco = updatable as HexCellObject;
						if (_team == Team.all || hco.Team == _team)
						{
							(updatable as HexCellObject).TryReceiveDamages(1000000);
						}
					}
				}
			}
		}

		/// <summary>
		/// Any team other than player clears the enemy battleship.
		/// </summary>
		public void ClearAllCriticalsFor(Team _team)
		{
			if (_team == Team.player)
				PlayerBattleship.RemoveAllCriticalEffects();
			else
				EnemyBattleship.RemoveAllCriticalEffects();
		}

		/// <summary>
		/// The bool passed on victory is true when the player had no squadron wrecked in this
		/// fight.
		/// </summary>
		public event UnityAction<bool> OnPlayerVictory;
		public event UnityAction OnPlayerDefeat;
		public event UnityAction OnEnemySurrenderProposal;
		public event UnityAction<HexCellObject> OnHcoCreated;
		public event UnityAction<Weapon> OnWeaponDeployed;
		public event UnityAction<Weapon> OnWeaponUnDeployed;
		public event UnityAction<Projectile> OnProjectileCreated;
		public event UnityAction<string, Vector3> OnEffectRequired;
		public event UnityAction<Vector3, string, FeedbackColorType> OnDisapearingTextRequired;
		public event UnityAction<Vector3, string, Sprite, FeedbackColorType> OnDisapearingTextAndIconRequired;
		public event UnityAction<NotificationType> OnNotificationRequired;

		/// <summary>
		/// The player is checked first, so if both battleships are dead at once the result is a
		/// defeat.
		/// </summary>
		public void CheckEndOfFight()
		{
			if (PlayerBattleship != null && !PlayerBattleship.BattleshipState.BattleshipLife.IsAlive())
			{
				TriggerPlayerDefeat();
			}
			else if (EnemyBattleship != null && !EnemyBattleship.BattleshipState.BattleshipLife.IsAlive())
			{
				TriggerPlayerVictory();
			}
		}

		/// <summary>
		/// Grows only in Update while the fight is in progress and not paused; surrender is offered
		/// only after it exceeds SurrenderMinTimeElapsed.
		/// </summary>
		private float playingTimeSinceFightStart;
		private bool surrenderChanceHappened = false;
		/// <summary>
		/// Squadrons per team removed with no life left, incremented in HcoRemoved.
		/// </summary>
		private Dictionary<Team, int> wreckedSquadrons;
		private bool canSurrenderChecked = false;
		/// <summary>
		/// Called by every Update while in progress; it proposes surrender at most once per fight
		/// and only when every condition below holds.
		/// </summary>
		public void CheckSurrenderOpportunity()
		{
			if (!surrenderChanceHappened && CanSurrender && playingTimeSinceFightStart > fightConfigs.SurrenderMinTimeElapsed)
			{
				if (EnemyBattleship != null)
				{
					int enemySquadronCount = GetCount<HcoSquadron>(Team.enemy);
					int enemyBattleshipHealthLost = EnemyBattleship.BattleshipState.BattleshipLife.GetBrokenHullPartCount();

					int playerWreckedSquadronCount = wreckedSquadrons[Team.player];
					int playerBattleshipHealthLost = PlayerBattleship.BattleshipState.BattleshipLife.GetBrokenHullPartCount();

					// Enemy side: few squadrons left, and either enough hull parts broken or a
					// hull of a single part. With a threshold of 1 remaining squadron, an enemy
					// still fielding 2 squadrons blocks the proposal.
					bool isIAFewSquadronRemaining = enemySquadronCount <= fightConfigs.SurrenderMinEnemyRemainingSquadron;
					bool isIADamagedHullBar = enemyBattleshipHealthLost >= fightConfigs.SurrenderMinEnemyLostHullBar || EnemyBattleship.BattleshipState.BattleshipLife.GetHullPartCount() == 1;

					// Player side: few squadrons wrecked, few hull parts broken, battleship alive
					// and not in low life.
					bool isPlayerFewWreckedSquadron = playerWreckedSquadronCount <= fightConfigs.SurrenderMaxPlayerDamagedSquadron;
					bool isPlayerManyDamageHullBar = playerBattleshipHealthLost <= fightConfigs.SurrenderMaxPlayerLostHullBar;
					bool isPlayerBattlehipNotDestroyed = PlayerBattleship.BattleshipState.BattleshipLife.IsAlive();
					bool isPlayerBattleshipNotDestroying = !PlayerBattleship.BattleshipState.BattleshipLife.IsLowLife();

					// Any Projectile in the Team.enemy list whose origin weapon has a deployable
					// weapon blocks the proposal.
					bool noPlayerWeaponPointed = true;
					var playerProjectiles = GetList<Projectile>(Team.enemy);
					if (playerProjectiles != null)
					{
						foreach (var item in playerProjectiles)
						{
							var projectile = item as Projectile;
							if (projectile != null && projectile.WeaponOrigin != null && projectile.WeaponOrigin.DeployableWeapon != null)
							{
								noPlayerWeaponPointed = false;
								break;
							}
						}
					}

					bool isPartOfAFight = GameState.PlayerState.CurrentFightDescriptor != null;

					bool isSystemNotHostile = GameState.PlayerState.CurrentSystem.AlertLevel != NavigationAlertLevel.Hostile;

					if (isIAFewSquadronRemaining && isIADamagedHullBar && isPlayerFewWreckedSquadron && isPlayerManyDamageHullBar
						&& isPlayerBattlehipNotDestroyed && isPlayerBattleshipNotDestroying
						&& noPlayerWeaponPointed && isSystemNotHostile && isPartOfAFight)
					{
						// The flag stops repeat offers. The forced pause runs even if already
						// paused, and the Surrender state stops Update from advancing updatables
						// until RestorePreviousSpeed returns the state to InProgress.
						surrenderChanceHappened = true;
						Pause(true);
						CurrentFightState = FightState.Surrender;
						if (OnEnemySurrenderProposal != null)
						{
							OnEnemySurrenderProposal();
						}
					}
				}
			}
		}

		/// <summary>
		/// The new environment is updated like any other updatable and is indexed under its own
		/// type.
		/// </summary>
		public void AddEnvironment(EnvironmentType _type)
		{
			CurrentEnvironment = new Environment(_type);
			updatables.Add(CurrentEnvironment);
		}

		public enum FightState
		{
			Init,
			InProgress,
			PlayerWon,
			EnemyWon,
			Surrender,
		}

		/// <summary>
		/// Detaches the battleship and tutorial handlers, then nulls the static instance before
		/// clearing its updatables, so HasInstance is false while they are cleared. The static
		/// speed mode is left as it is.
		/// </summary>
		public static void Clear()
		{
			if (instance != null)
			{
				if (instance.EnemyBattleship != null)
				{
					instance.EnemyBattleship.OnDefeated -= instance.OnBattleshipDefeatedCb;
				}
				if (instance.PlayerBattleship != null)
				{
					instance.PlayerBattleship.OnDefeated -= instance.OnBattleshipDefeatedCb;
				}
				if (CryingSuns.Tutorial.TutorialController.Instance != null)
				{
					CryingSuns.Tutorial.TutorialController.Instance.OnTutorialShowing -= instance.OnTutorialShowingCb;
				}

				var battlefieldToClear = instance;
				instance = null;

				if (battlefieldToClear.updatables != null)
				{
					battlefieldToClear.updatables.Clear();
				}
			}
		}

		/// <summary>
		/// Time always advances; units, reinforcements and the surrender check only run while
		/// InProgress, and play time counts only outside pause.
		/// </summary>
		public void Update(float _time)
		{
			Time += _time;

			if (CurrentFightState == FightState.InProgress)
			{
				updatables.Update(_time);
				squadronReinforcementManager.Update(_time);

				if (!IsPaused)
				{
					playingTimeSinceFightStart += _time;
				}

				CheckSurrenderOpportunity();
			}
		}

		/// <summary>
		/// Does nothing when there is no instance.
		/// </summary>
		public static void ChangeState(FightState _newFightState)
		{
			if (HasInstance)
			{
				instance.CurrentFightState = _newFightState;
			}
		}

		public enum FightSpeedModeType
		{
			Play,
			Pause,
			FastForward
		}

		/// <summary>
		/// Routes to the matching static setter; an unknown value fails an assertion.
		/// </summary>
		public static void SetSpeedMode(FightSpeedModeType _speedMode)
		{
			switch (_speedMode)
			{
				case FightSpeedModeType.FastForward:
					FastForward();
					break;
				case FightSpeedModeType.Pause:
					Pause();
					break;
				case FightSpeedModeType.Play:
					SetNormalSpeed();
					break;
				default:
					Assert.IsFalse(true, "Not implemented for speedMode " + _speedMode);
					break;
			}
		}

		/// <summary>
		/// Sets the state back to InProgress and reapplies the mode saved by the last FastForward
		/// call: Play, then FastForward, then this call returns to Play. It needs a live instance.
		/// </summary>
		public static void RestorePreviousSpeed()
		{
			instance.CurrentFightState = FightState.InProgress;
			Battlefield.SetSpeedMode(speedModeBeforeAcceleration);
		}

		/// <summary>
		/// Does nothing without an instance, or when already paused unless _force is set; otherwise
		/// it stops Unity's time scale, fires the pause audio link and raises OnSpeedChanged.
		/// </summary>
		public static void Pause(bool _force = false)
		{
			if (HasInstance && (currentSpeedMode != FightSpeedModeType.Pause || _force))
			{
				UnityEngine.Time.timeScale = TIME_SCALE_PAUSE;
				currentSpeedMode = FightSpeedModeType.Pause;
				WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightPaused);

				if (Instance.OnSpeedChanged != null)
				{
					Instance.OnSpeedChanged();
				}
			}
		}

		/// <summary>
		/// These request methods forward to view subscribers and do nothing when none are attached.
		/// </summary>
		public void RequireEffect(string _effectId, Vector3 _position)
		{
			if (OnEffectRequired != null)
			{
				OnEffectRequired(_effectId, _position);
			}
		}

		public void RequireDisapearingText(Vector3 _position, string _textToDisplay, FeedbackColorType _feedbackColorType)
		{
			if (OnDisapearingTextRequired != null)
			{
				OnDisapearingTextRequired(_position, _textToDisplay, _feedbackColorType);
			}
		}

		public void RequireDisapearingTextAndIcon(Vector3 _position, string _textToDisplay, Sprite _icon, FeedbackColorType _feedbackColorType)
		{
			if (OnDisapearingTextAndIconRequired != null)
			{
				OnDisapearingTextAndIconRequired(_position, _textToDisplay, _icon, _feedbackColorType);
			}
		}

		public void RequireNotification(NotificationType _notificationType)
		{
			if (OnNotificationRequired != null)
			{
				OnNotificationRequired(_notificationType);
			}
		}

		/// <summary>
		/// The regular-fight audio link fires only while the fight is in progress; any change to a
		/// running speed ends the first pause.
		/// </summary>
		public static void SetNormalSpeed()
		{
			if (HasInstance)
			{
				currentSpeedMode = FightSpeedModeType.Play;
				UnityEngine.Time.timeScale = TIME_SCALE_PLAY;

				if (Instance.CurrentFightState == FightState.InProgress)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightRegular);
				}

				Instance.isDuringFirstPause = false;

				if (Instance.OnSpeedChanged != null)
				{
					Instance.OnSpeedChanged();
				}
			}
		}

		public static void FastForward()
		{
			if (HasInstance)
			{
				// Saves the mode being left so RestorePreviousSpeed can return to it.
				speedModeBeforeAcceleration = currentSpeedMode;
				currentSpeedMode = FightSpeedModeType.FastForward;
				UnityEngine.Time.timeScale = TIME_SCALE_FASTFORWARD;

				if (Instance.CurrentFightState == FightState.InProgress)
				{
					WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightRegular);
				}

				Instance.isDuringFirstPause = false;

				if (Instance.OnSpeedChanged != null)
				{
					Instance.OnSpeedChanged();
				}
			}
		}

		/// <summary>
		/// Uses the first battleship part's main cell; outside play mode a missing battleship gives
		/// null without asserting.
		/// </summary>
		public HexCell GetDeployCell(Team _team)
		{
			var battleship = _team == Team.player ? PlayerBattleship : EnemyBattleship;
			if (Application.isPlaying)
			{
				Assert.IsNotNull(battleship, "WARNING : Battleship " + _team + " should not be null");
			}
			if (battleship != null)
			{
				return battleship.BattleshipParts[0].MainCell;
			}
			return null;
		}

		/// <summary>
		/// Steps one cell diagonally from the deploy cell: a player deploy cell at (2, 5) gives (3,
		/// 4), and an enemy one at (10, 3) gives (9, 4).
		/// </summary>
		public HexCell GetDeployDestCell(Team _team)
		{
			var deployCell = GetDeployCell(_team);
			Assert.IsNotNull(deployCell, "Unable to find deployCell for team \"" + _team + "\"");
			if (_team == Team.player)
			{
				return this.HexGrid.GetCellAt(deployCell.X + 1, deployCell.Y - 1);
			}
			else
			{
				return this.HexGrid.GetCellAt(deployCell.X - 1, deployCell.Y + 1);
			}
		}

		/// <summary>
		/// Four offsets in the row next to the battleship: the player row is y − 1 with x from 0 to
		/// 3, and the enemy row is y + 1 with x from 0 to −3.
		/// </summary>
		public HexGabarit GetBattleshipNeighbourGabarit(Team _team)
		{
			HexGabarit ret;
			if (_team == Team.player)
			{
				ret = new HexGabarit(new[] {
					new HexGabarit.HexGabaritItem(0, -1),
					new HexGabarit.HexGabaritItem(1, -1),
					new HexGabarit.HexGabaritItem(2, -1),
					new HexGabarit.HexGabaritItem(3, -1),
				});
			}
			else
			{
				ret = new HexGabarit(new[] {
					new HexGabarit.HexGabaritItem(0, 1),
					new HexGabarit.HexGabaritItem(-1, 1),
					new HexGabarit.HexGabaritItem(-2, 1),
					new HexGabarit.HexGabaritItem(-3, 1),
				});
			}
			return ret;
		}

		/// <summary>
		/// Only one battleship per side is accepted, and any team other than enemy is stored as the
		/// player. The defeat handler ties each battleship to CheckEndOfFight.
		/// </summary>
		public void BattleshipCreated(BattleshipStateForFight _battleship)
		{
			if (_battleship.Team == Team.enemy)
			{
				if (EnemyBattleship != null)
				{
					throw new Exception("Two ennemy battleship created");
				}
				EnemyBattleship = _battleship;
				EnemyBattleship.OnDefeated += OnBattleshipDefeatedCb;
			}
			else
			{
				if (PlayerBattleship != null)
				{
					throw new Exception("Two human battleship created");
				}
				PlayerBattleship = _battleship;
				PlayerBattleship.OnDefeated += OnBattleshipDefeatedCb;
			}

			updatables.Add(_battleship);
		}

		/// <summary>
		/// Indexed through updatables; the OnRemove hook only unsubscribes itself when the
		/// projectile leaves.
		/// </summary>
		public void ProjectileCreated(Weapon _weapon, Projectile _projectile)
		{
			updatables.Add(_projectile);

			_projectile.OnRemove += ProjectileRemoved;
			if (OnProjectileCreated != null)
			{
				OnProjectileCreated(_projectile);
			}
		}

		public void ProjectileRemoved(IRemovableUpdatable _projectile)
		{
			_projectile.OnRemove -= ProjectileRemoved;
		}

		/// <summary>
		/// While deployed, each projectile the weapon fires passes through ProjectileCreated;
		/// WeaponUnDeployed undoes this hook.
		/// </summary>
		public void WeaponDeployed(Weapon _weapon)
		{
			_weapon.OnProjectileCreated += ProjectileCreated;
			if (OnWeaponDeployed != null)
			{
				OnWeaponDeployed.Invoke(_weapon);
			}
		}

		public void WeaponUnDeployed(Weapon _weapon)
		{
			_weapon.OnProjectileCreated -= ProjectileCreated;
			if (OnWeaponUnDeployed != null)
			{
				OnWeaponUnDeployed.Invoke(_weapon);
			}
		}

		/// <summary>
		/// Hooks the unit's skirmish and ranged weapons so their projectiles are tracked, and hooks
		/// its removal to HcoRemoved.
		/// </summary>
		public void HcoCreated(HexCellObject _hco)
		{
			updatables.Add(_hco);

			if (OnHcoCreated != null)
			{
				OnHcoCreated(_hco);
			}

			if (_hco.HasSkirmishWeapon())
			{
				_hco.SkirmishWeapon.OnProjectileCreated += ProjectileCreated;
			}
			if (_hco.HasRangedWeapon())
			{
				_hco.RangedWeapon.OnProjectileCreated += ProjectileCreated;
			}

			_hco.OnRemove += HcoRemoved;
		}

		/// <summary>
		/// Mirrors the hooks set in HcoCreated; the removed item is cast to HexCellObject.
		/// </summary>
		public void HcoRemoved(IRemovableUpdatable _hco)
		{
			var hexCellObject = _hco as HexCellObject;
			hexCellObject.OnRemove -= HcoRemoved;

			if (hexCellObject.HasSkirmishWeapon())
			{
				hexCellObject.SkirmishWeapon.OnProjectileCreated -= ProjectileCreated;
			}
			if (hexCellObject.HasRangedWeapon())
			{
				hexCellObject.RangedWeapon.OnProjectileCreated -= ProjectileCreated;
			}

			// Only removals with no life left count as deaths. Squadrons also raise the wrecked
			// count, and player or enemy deaths are queued with the current Time and frame.
			if (hexCellObject.Life <= 0)
			{
				if (hexCellObject is HcoSquadron)
				{
					wreckedSquadrons[hexCellObject.Team]++;
				}
				if (hexCellObject.Team == Team.player)
				{
					lastPlayerDeadHcos.Add(new DeadHco(hexCellObject, Time, UnityEngine.Time.frameCount));
				}
				else if (hexCellObject.Team == Team.enemy)
				{
					lastEnnemyDeadHcos.Add(new DeadHco(hexCellObject, Time, UnityEngine.Time.frameCount));
				}
			}
		}

		/// <summary>
		/// A death passes if it lies within _delay seconds of Time or within _frameDelay frames.
		/// For a death at Time 10.0, frame 600, with delay 0.5 and frame delay 2: Time 10.4 passes,
		/// Time 11.0 at frame 601 still passes on frames, and Time 11.0 at frame 603 fails.
		/// </summary>
		private bool IsDeathTimeConstraintOk(float _hcoTimeOfDeath, int _hcoFrameOfDeath, float _delay, int _frameDelay, Team _team)
		{
			bool isTimeOk = (_hcoTimeOfDeath + _delay) >= Time;
			bool isFrameOk = (_hcoFrameOfDeath + _frameDelay) >= UnityEngine.Time.frameCount;
			return isTimeOk || isFrameOk;
		}

		/// <summary>
		/// Scans from _index forward without removing anything and returns true on the first recent
		/// entry that is not IsKrafted. Only the player and enemy teams have a list.
		/// </summary>
		public bool HasDeadHcoCandidate(float _delay, int _frameDelay, Team _team, int _index = 0)
		{
			List<DeadHco> lastHcosDead = null;
			if (_team == Team.player) lastHcosDead = lastPlayerDeadHcos;
			else if (_team == Team.enemy) lastHcosDead = lastEnnemyDeadHcos;

			if (_index < lastHcosDead.Count && lastHcosDead.Count > 0)
			{
				bool isTimeConstraintOk = IsDeathTimeConstraintOk(lastHcosDead[_index].timeOfDeath, lastHcosDead[_index].frameOfDeath, _delay, _frameDelay, _team);
				bool hasNotBeenKrafted = !lastHcosDead[_index].hexCellObject.IsKrafted;

				if (isTimeConstraintOk && hasNotBeenKrafted)
				{
					return true;
				}
				else
				{
					return HasDeadHcoCandidate(_delay, _frameDelay, _team, _index + 1);
				}
			}

			return false;
		}

		/// <summary>
		/// Consumes entries from the oldest: each checked entry is removed, stale or IsKrafted ones
		/// are skipped by recursion, and the first match is returned; an empty list or another team
		/// gives null.
		/// </summary>
		public HexCellObject GetLastHcoDeadWithin(float _delay, int _frameDelay, Team _team)
		{
			List<DeadHco> lastHcosDead = null;
			if (_team == Team.player) lastHcosDead = lastPlayerDeadHcos;
			else if (_team == Team.enemy) lastHcosDead = lastEnnemyDeadHcos;

			if (lastHcosDead != null)
				if (lastHcosDead.Count > 0)
				{
					var hco = lastHcosDead[0].hexCellObject;
					bool isTimeConstraintOk = IsDeathTimeConstraintOk(lastHcosDead[0].timeOfDeath, lastHcosDead[0].frameOfDeath, _delay, _frameDelay,_team);
					bool hasNotBeenKrafted = !hco.IsKrafted;

					lastHcosDead.RemoveAt(0);

					if (isTimeConstraintOk && hasNotBeenKrafted)
					{
						return hco;
					}
					else
					{
						return GetLastHcoDeadWithin(_delay, _frameDelay, _team);
					}
				}

			return null;
		}

		public void ResetLastHcosDead(Team _team)
		{
			if (_team == Team.player)
			{
				lastPlayerDeadHcos.Clear();
			}
			else if (_team == Team.enemy)
			{
				lastEnnemyDeadHcos.Clear();
			}
		}

		public BattleshipStateForFight GetBattleship(Team _team)
		{
			return _team == Team.enemy ? EnemyBattleship : PlayerBattleship;
		}

		/// <summary>
		/// Repeat calls return early. The wrecked count is read before cleanup, and CleanAfterFight
		/// runs while the instance still exists, since SetNormalSpeed does nothing once Clear has
		/// nulled it.
		/// </summary>
		public void TriggerPlayerVictory()
		{
			if (CurrentFightState == FightState.PlayerWon)
			{
				return;
			}
			CurrentFightState = FightState.PlayerWon;
			var noSquadronWrecked = wreckedSquadrons[Team.player] == 0;
			CleanAfterFight();
			if (OnPlayerVictory != null)
			{
				OnPlayerVictory(noSquadronWrecked);
			}
			Clear();
		}

		/// <summary>
		/// Needs both battleships, the current POI and the player controller to be set, and
		/// restores normal time scale first.
		/// </summary>
		private void CleanAfterFight()
		{
			Battlefield.SetNormalSpeed();
			GameState.PlayerState.CurrentPOI.FightOccured();
			PlayerBattleship.CleanAfterFight();
			PlayerController.Instance.CleanAllPlannedAction();
			EnemyBattleship.CleanUponRemoval();
		}

		public void ObtainFakeDefeat()
		{
			TriggerPlayerDefeat();
		}

		/// <summary>
		/// Lowers enemy life by 2000 up to a hundred times, stopping as soon as it is no longer
		/// alive.
		/// </summary>
		public void ObtainFakeVictory()
		{
			for (var i = 0; i < 100; i++)
			{
				EnemyBattleship.BattleshipState.BattleshipLife.ChangeBy(-2000f);
				if (!EnemyBattleship.BattleshipState.BattleshipLife.IsAlive())
				{
					break;
				}
			}
		}

		/// <summary>
		/// Same order as victory: cleanup, then the event, then Clear.
		/// </summary>
		private void TriggerPlayerDefeat()
		{
			CurrentFightState = FightState.EnemyWon;
			CleanAfterFight();
			if (OnPlayerDefeat != null)
			{
				OnPlayerDefeat();
			}
			Clear();
		}

		/// <summary>
		/// Each configuration yields one squadron on the battleship's team; a null result from
		/// CreateSquadron is ignored.
		/// </summary>
		public void CreateSquadrons(List<SquadronConfiguration> _squadrons, BattleshipStateForFight _battleship)
		{
			int i = 0;
			foreach (SquadronConfiguration squadronConfiguration in _squadrons)
			{
				CreateSquadron(squadronConfiguration, _battleship.Team);
				i++;
			}
		}

		/// <summary>
		/// Returns null when the rolled definition is null or no cell is found. A _life of -1 means
		/// the default: a wrecked roll then gets WreckedLife times the battleship's
		/// WreckedLifeFactor, so 40 × 0.5 gives 20; otherwise -1 is passed through.
		/// </summary>
		public HcoSquadron CreateSquadron(SquadronConfiguration _squadronConfig, Team _team, float _life = -1f)
		{
			HcoSquadron ret = null;
			SquadronConfigurationData squadronConfigData = _squadronConfig.RollSquadron(randomizer);
			SquadronDefinition squadronDefinition = squadronConfigData.GetDefinition();

			if (squadronDefinition != null)
			{
				HexCell deployCell = _squadronConfig.FindCell();
				Assert.IsNotNull(deployCell, "Unable to find unoccupied cell for squadron configuration " + _squadronConfig);
				if (deployCell != null)
				{
					var battleshipState = Instance.GetBattleship(_team).BattleshipState;

					float life = _life;
					if (squadronConfigData.isWrecked && life == -1)
					{
						life = squadronDefinition.WreckedLife * battleshipState.WreckedLifeFactor;
					}
					ret = HcoSquadronFactory.CreateFromDefinition(_team, deployCell, squadronDefinition, "", squadronConfigData.isWrecked, life);

					// Chains safest paths through each destination in order. The first cell of
					// each segment is dropped because it repeats the previous end, so deploy cell
					// A, then B, then C gives the cells after A up to B, then the cells after B up
					// to C, with B listed once.
					if (_squadronConfig.squadronDestinations.Count > 0)
					{
						List<HexCell> cells = new List<HexCell>();
						List<HexCell> tempPath = new List<HexCell>();
						HexCell startCell = deployCell;
						foreach (var destination in _squadronConfig.squadronDestinations)
						{
							var destinationCell = this.HexGrid.GetCellAt(destination);
							this.HexGrid.FillWithSafestPathBetween(tempPath, startCell, destinationCell, _team);
							tempPath.RemoveAt(0);
							foreach (var path in tempPath)
							{
								cells.Add(path);
							}
							startCell = destinationCell;
						}
						ret.SetDestinations(cells);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns the first hovered squadron of any team, or null.
		/// </summary>
		public HcoSquadron GetHoveredSquadron()
		{
			var squadrons = GetReadOnlyList<HcoSquadron>();
			if (squadrons != null)
			{
				foreach (HcoSquadron hcoSquadron in squadrons)
				{
					if (hcoSquadron != null && hcoSquadron.Hovered)
					{
						return hcoSquadron;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Wraps the live list, so later adds and removes show through; null when nothing of that
		/// type and team was ever added.
		/// </summary>
		public ReadOnlyCollection<IUpdatable> GetReadOnlyList<T>(Team _team = Team.all) where T : class, IUpdatable
		{
			var list = GetList<T>(_team);
			if (list != null)
			{
				return new ReadOnlyCollection<IUpdatable>(list);
			}

			return null;
		}

		/// <summary>
		/// Defaults to Team.none, which only holds items that are not ITeamed or whose team is
		/// none; pass Team.all to count every team.
		/// </summary>
		public int GetCount<T>(Team _team = Team.none) where T : class, IUpdatable
		{
			var list = GetList<T>(_team);
			if (list == null)
			{
				return 0;
			}

			return list.Count;
		}

		/// <summary>
		/// When set, _type overrides T; the removal path uses this while walking base classes.
		/// </summary>
		private List<IUpdatable> GetList<T>(Team _team = Team.none, Type _type = null) where T : class, IUpdatable
		{
			Dictionary<Team, List<IUpdatable>> dictionaryByTeam;
			var queriedType = _type != null ? _type : typeof(T);
			dictionaryLists.TryGetValue(queriedType, out dictionaryByTeam);

			if (dictionaryByTeam != null)
			{
				List<IUpdatable> outList;
				dictionaryByTeam.TryGetValue(_team, out outList);

				if (outList != null)
				{
					return outList;
				}
			}
			return null;
		}

		/// <summary>
		/// A player HcoSquadron goes into its own class and each base class, under player and again
		/// under Team.all; an item whose team is already Team.all is added once.
		/// </summary>
		private void RecursiveAddToType<T>(T _item, Type _type) where T : class, IUpdatable
		{
			var teamed = _item as ITeamed;
			var team = Team.none;
			if (teamed != null)
			{
				team = teamed.Team;
			}
			RecursiveAddToTypeForTeam(_item, _type, team);

			if (team != Team.all)
			{
				// Team.all is where ALL objects are available.
				RecursiveAddToTypeForTeam(_item, _type, Team.all);
			}
		}

		private void RecursiveAddToTypeForTeam<T>(T _item, Type _type, Team _team) where T : class, IUpdatable
		{
			// Make dictionaryByTeam.
			Dictionary<Team, List<IUpdatable>> dictionaryByTeam;
			dictionaryLists.TryGetValue(_type, out dictionaryByTeam);
			if (dictionaryByTeam == null)
			{
				dictionaryByTeam = new Dictionary<Team, List<IUpdatable>>();
				dictionaryLists.Add(_type, dictionaryByTeam);
			}

			// Make list.
			List<IUpdatable> outList;
			dictionaryByTeam.TryGetValue(_team, out outList);
			if (outList == null)
			{
				outList = new List<IUpdatable>();
				dictionaryByTeam.Add(_team, outList);
			}

			// Add
			outList.Add(_item);
			// Walking BaseType stops before object, so every class ancestor except object receives
			// the item.
			Type type2 = _type.BaseType;

			if (!type2.Equals(typeof(object)))
			{
				RecursiveAddToTypeForTeam(_item, type2, _team);
			}
		}

		private void Add<T>(T _item) where T : class, IUpdatable
		{
			RecursiveAddToType(_item, _item.GetType());
		}

		private void Remove<T>(T _item) where T : class, IUpdatable
		{
			RecursiveRemoveFromType(_item, _item.GetType());
		}

		private void RecursiveRemoveFromType<T>(T _item, Type _type) where T : class, IUpdatable
		{
			var teamed = _item as ITeamed;
			var team = Team.none;
			if (teamed != null)
			{
				team = teamed.Team;
			}
			RecursiveRemoveFromTypeForTeam(_item, _type, team);
			// Removes from the item's team and from Team.all, walking the same class chain as the
			// add.
			RecursiveRemoveFromTypeForTeam(_item, _type, Team.all);
		}

		private void RecursiveRemoveFromTypeForTeam<T>(T _item, Type _type, Team _team) where T : class, IUpdatable
		{
			List<IUpdatable> outList = GetList<T>(_team, _type);
			if (outList != null)
			{
				outList.Remove(_item);
			}
			else
			{
				Debug.LogWarning("Trying to remove a IUpdatable not in the lists");
			}

			Type type2 = _type.BaseType;

			if (!type2.Equals(typeof(object)))
			{
				RecursiveRemoveFromTypeForTeam(_item, type2, _team);
			}
		}

		/// <summary>
		/// Indexes into insertion order for that type and team; an index past the end gives null.
		/// </summary>
		public T Get<T>(int _index, Team _team = Team.none) where T : class, IUpdatable
		{
			var list = GetList<T>(_team);
			if (list != null && list.Count > _index)
			{
				return list[_index] as T;
			}
			return null;
		}

		/// <summary>
		/// Returns the first damage absorber on the unit's main cell, or null.
		/// </summary>
		public HexCellObject TryGetAsteroidFieldForSquadron(HexCellObject _unit) // DamageAbsorber qui n'est pas forcément un AsteroidField.
		{
			var mainCell = _unit.MainCell;
			if (mainCell.HasAbsorber())
			{
				return mainCell.GetFirstDamageAbsorber();
			}

			return null;
		}
	}
}

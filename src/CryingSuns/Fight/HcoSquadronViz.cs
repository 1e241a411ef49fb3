/*
 * Mirrors an HcoSquadron model in the scene. Init binds to the model's events, spawns one ship viz
 * per alive ship in a formation, and sends the model's state to the PlayMaker machine. Each frame,
 * Update snaps the transform to the model's position and orientation, toggles the stun and tesla
 * effects, starts or stops movement sounds, and refreshes the path preview, under-attack markers,
 * ranged-target arc and team color. Modifier callbacks add or remove effect prefabs tracked by key
 * in spawnedEffects, and life changes trim the ship list. OnRemoveCb tears down the ships and
 * destroys the object, and OnDestroy then unsubscribes from the model.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.Events;
using CryingSuns.Tools.Audio;
using System.Collections.Generic;
using System;
using CryingSuns.Tools;
using CryingSuns.PlayerStatus;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
   /// <summary>
   /// The FiniteStateMachine property fetches this component on every access, and Init sends it an
   /// event, so the component must be present.
   /// </summary>
   [RequireComponent(typeof(PlayMakerFSM))]
    public class HcoSquadronViz : MonoBehaviour, IMovable, IWithPosition, ISelectable, ITeamed, IFiniteStateMachineProvider
    {
        public HcoSquadron Squadron
        {
            get
            {
                return squadron;
            }
        }
        public HexPathUI HexPathUI { get { return hexPathUI; } }

        /// <summary>
        /// Seconds after Init during which a non-player squadron still counts as stealthed but
        /// visible, and so stays selectable.
        /// </summary>
        public const float TIME_BEFORE_FULLY_INVISIBLE = 1f;

			/// <summary>
			/// ApplyEffect's switch matches these effect keys as literal strings, so changing a
			/// value here means changing the matching case there as well.
			/// </summary>
			public const string FREEZE_EFFECT = "freeze";

			public const string STASIS_EFFECT = "stasis";

			public const string STUN_EFFECT = "stun";

			public const string INVINCIBLE_EFFECT = "invincible";

			public const string TESLA_EFFECT = "teslaDOT";

			public const float ROTATION_SPEED_DEGREE = 10f;

			public const float ROTATION_SPEED_HOVERED_DEGREE = 70f;

			/// <summary>
			/// Life-ratio tiers for StartMovementSound: 0.66 and above is high, from 0.33 up to
			/// 0.66 is medium, and below 0.33 is low. For example, 50 of 100 life gives 0.5, which
			/// is medium.
			/// </summary>
			private const float HIGH_QUANTITY_MIN_THRESOLD = 0.66f;

			private const float MEDIUM_QUANITITY_MIN_THRESOLD = 0.33f;

			/// <summary>
			/// Raised by the ISelectable.Selected setter, only when the value actually changes.
			/// </summary>
			public UnityAction<HcoSquadronViz, bool> OnSelectionStateChanged;

			#pragma warning disable 649
			[SerializeField]
			private HexPathUI hexPathUI;
			#pragma warning restore 649

			#pragma warning disable 649
			[SerializeField]
			private SpriteRenderer criticalSprite;
			#pragma warning restore 649

			#pragma warning disable 649
			[SerializeField]
			private LineRenderer rangeLine;
			#pragma warning restore 649

			#pragma warning disable 649
			[SerializeField]
			private GameObject rangeArrow;
			#pragma warning restore 649

			#pragma warning disable 649
			[SerializeField]
			private GameObject rangeArrowStart;
			#pragma warning restore 649

			#pragma warning disable 649
			/// <summary>
			/// Number of points on the range arc. ShowRangedTarget reads point index 1, so the
			/// value must be at least 2.
			/// </summary>
			[SerializeField]
			private int trajectoryResolution = 11;
			#pragma warning restore 649

			#pragma warning disable 649
			[SerializeField]
			private GameObject underAttackRanged;
			#pragma warning restore 649

			#pragma warning disable 649
			[SerializeField]
			private GameObject underAttackMele;
			#pragma warning restore 649

			#pragma warning disable 649
			[SerializeField]
			private ShieldViz shieldViz;
			#pragma warning restore 649

			#pragma warning disable 649
			[SerializeField]
			private List<SpriteRenderer> renderersToTeamColor;
			#pragma warning restore 649

			/// <summary>
			/// Set by Init. AliveShips interpolates between the minimum and the full count using
			/// the life ratio.
			/// </summary>
			private int fullSquadronShipCount;

			private int minSquadronAliveShips;

			/// <summary>
			/// Holds HasAPathToFollow from the previous frame. Update writes it after
			/// TriggerMoveSoundEvent, so that method compares the previous frame with the current
			/// one.
			/// </summary>
			private bool wasMoving;

			/// <summary>
			/// False while Init runs. In that window, UpdateShipCount destroys the whole game
			/// object instead of individual ships.
			/// </summary>
			private bool isInitialized;

			private bool selected;

			private float createdAt;

			/// <summary>
			/// Set when movement starts during a pause, so the start sound is deferred until play
			/// resumes while a path still exists.
			/// </summary>
			private bool shouldTriggerSoundAtPauseResume;

			/// <summary>
			/// Ships in creation order. UpdateShipCount removes entries from the end of this list.
			/// </summary>
			[SerializeField]
			public List<HcoSquadronShipViz> squadronShipVizList = new List<HcoSquadronShipViz>();

			/// <summary>
			/// At most one spawned instance per effect key. ApplyEffect does nothing for a key that
			/// is already present.
			/// </summary>
			private Dictionary<string, GameObject> spawnedEffects = new Dictionary<string, GameObject>();

			private HcoSquadron squadron;

			/// <summary>
			/// Computed as minimum plus ceil(ratio × (full − minimum)). For example, with 5 ships,
			/// a minimum of 1 and a ratio of 0.3: 0.3 × 4 = 1.2, which rounds up to 2, giving 3
			/// ships. A ratio of 1 gives the full count, and a ratio of 0 gives the minimum.
			/// </summary>
			private int AliveShips
			{
				get
				{
					float lifeRatio = squadron.Life / squadron.LifeMax;
					return minSquadronAliveShips + Mathf.CeilToInt(lifeRatio * (float)(fullSquadronShipCount - minSquadronAliveShips));
				}
			}

			public Team Team
			{
				get
				{
					return Squadron.Team;
				}
			}

			public List<HexCell> CellsPath
			{
				get
				{
					return Squadron.CellsPath;
				}
			}

			private float LifePercentage
			{
				get
				{
					return squadron.Life / squadron.LifeMax;
				}
			}

			/// <summary>
			/// Looked up with GetComponent on every access instead of being cached.
			/// </summary>
			public Fsm FiniteStateMachine
			{
				get
				{
					return GetComponent<PlayMakerFSM>().Fsm;
				}
			}

			/// <summary>
			/// Returns false in every case, so no state-machine transition is silenced for this
			/// provider.
			/// </summary>
			public bool ShouldSilenceTransition(string _transition, string _fromState)
			{
				return false;
			}

			/// <summary>
			/// 70 degrees while the model is hovered, 10 otherwise.
			/// </summary>
			private float SelectionIndicatorRotationSpeedDegrees
			{
				get
				{
					if (!Squadron.Hovered)
					{
						return ROTATION_SPEED_DEGREE;
					}
					return ROTATION_SPEED_HOVERED_DEGREE;
				}
			}

			/// <summary>
			/// Half-transparent white while unselected, opaque white once selected.
			/// </summary>
			private Color SelectionIndicatorColor
			{
				get
				{
					if (!selected)
					{
						return new Color(1f, 1f, 1f, 0.5f);
					}
					return Color.white;
				}
			}

			/// <summary>
			/// The setter acts only on a real change. It pushes the new value to the model first,
			/// then notifies OnSelectionStateChanged.
			/// </summary>
			bool ISelectable.Selected
			{
				get
				{
					return selected;
				}
				set
				{
					if (selected != value)
					{
						selected = value;
						((ISelectable)Squadron).Selected = value;
						if (OnSelectionStateChanged != null)
						{
							OnSelectionStateChanged(this, selected);
						}
					}
				}
			}

			public bool IsSelectable
			{
				get
				{
					// The this != null check uses Unity's overloaded equality, so a destroyed
					// component reports false. A squadron that is stealthed but visible stays
					// selectable even when the model says it is not.
					return this != null && Squadron != null && (Squadron.IsSelectable || IsStealthedButVisible);
				}
			}

			public bool HasPendingAction
			{
				get
				{
					return ((ISelectable)Squadron).HasPendingAction;
				}
				set
				{
					((ISelectable)Squadron).HasPendingAction = value;
				}
			}

			public event UnityAction<ISelectable> OnSelectionChanged;
			/// <summary>
			/// Re-raised by OnHasActionPendingChangedCb with this viz as the sender, not the model.
			/// </summary>
			public event UnityAction<ISelectable> OnHasActionPendingChanged;

			private bool SelectionFeedBackDisplayed
			{
				get
				{
					// True only when the squadron is hovered or selected and is also selectable.
					return (Squadron.Hovered || selected) && IsSelectable;
				}
			}

			public Vector3 Position
			{
				get
				{
					return ((IWithPosition)Squadron).Position;
				}
			}

			public HexCellObject TargetToChase
			{
				get
				{
					return Squadron.TargetToChase;
				}
			}

			public bool IsStealthedButVisible
			{
				get
				{
					// Player squadrons always qualify. Other squadrons qualify only for the first
					// second after Init.
					return Squadron.Team == Team.player || Time.time - createdAt <= TIME_BEFORE_FULLY_INVISIBLE;
				}
			}

			private void OnLifeChangedCb(ISquadron _squadron, float _life)
			{
				UpdateShipCount();
			}

			/// <summary>
			/// Only removes ships and never adds them, returning early when the list is not longer
			/// than AliveShips. It walks backwards so that removing an entry leaves the unvisited
			/// lower indices in place. For example, with 5 ships and 3 alive, indices 4 and 3 go.
			/// Before Init finishes, any excess destroys this whole game object instead.
			/// </summary>
			private void UpdateShipCount()
			{
				int aliveShips = AliveShips;
				if (squadronShipVizList.Count <= aliveShips)
				{
					return;
				}
				for (int shipIndex = squadronShipVizList.Count - 1; shipIndex >= 0; shipIndex--)
				{
					if (shipIndex > aliveShips - 1)
					{
						if (!isInitialized)
						{
							UnityEngine.Object.Destroy(base.gameObject);
						}
						else
						{
							squadronShipVizList[shipIndex].DestroyShip();
							squadronShipVizList.Remove(squadronShipVizList[shipIndex]);
						}
					}
				}
			}

			/// <summary>
			/// Called at the end of Init and on every Update. Non-player squadrons that are not
			/// visible have their team-colored renderers hidden. Otherwise each renderer is shown
			/// and tinted with the team color while keeping its own alpha.
			/// </summary>
			private void ApplyTeamColor()
			{
				if (!Squadron.IsVisible && Squadron.Team != Team.player)
				{
					foreach (SpriteRenderer teamColorRenderer in renderersToTeamColor)
					{
						teamColorRenderer.gameObject.SetActive(value: false);
					}
					return;
				}
				foreach (SpriteRenderer teamColorRenderer in renderersToTeamColor)
				{
					teamColorRenderer.gameObject.SetActive(value: true);
					teamColorRenderer.color = Team.GetTeamColor().EWithAlpha(teamColorRenderer.color.a);
				}
			}

			/// <summary>
			/// The order matters here. The two counts must be set before CreateShips because
			/// AliveShips reads them. UpdateShipCount runs while isInitialized is still false, and
			/// only then is the flag set. The handlers subscribed here are the ones OnDestroy
			/// removes.
			/// </summary>
			public virtual void Init(HcoSquadron _squadron, SquadronFormationType _formation, int _squadronCount, int _minAliveSquadron, HcoSquadronShipViz _shipVizPrefab, Transform _holder)
			{
				createdAt = Time.time;
				isInitialized = false;
				squadron = _squadron;
				base.transform.position = FightController.GetWorldPosition(Squadron.Position.x, Squadron.Position.y, 0f);
				base.transform.localRotation = Quaternion.identity;
				squadron.OnLifeChanged += OnLifeChangedCb;
				Squadron.OnBeingJammed += OnBeingJammed;
				Squadron.OnBeingUnjammed += OnBeingUnjammed;
				Squadron.OnRemove += OnRemoveCb;
				_squadron.RegisterToStateMachineProvider(this);
				base.name = Squadron.Id + "_" + Squadron.Team;
				minSquadronAliveShips = _minAliveSquadron;
				fullSquadronShipCount = _squadronCount;
				// Min caps the count at the full size in case the life ratio exceeds 1.
				CreateShips(Mathf.Min(AliveShips, fullSquadronShipCount), _formation, _shipVizPrefab, _holder);
				Squadron.OnSelectionChanged += OnSelectionChangedCb;
				Squadron.OnHoveredChanged += OnHoveredChangedCb;
				Squadron.OnHasActionPendingChanged += OnHasActionPendingChangedCb;
				if (Squadron.RangedWeapon != null)
				{
					Squadron.RangedWeapon.OnProjectileCreated += OnWeaponProjectileCreated;
				}
				// Sends "model_" followed by the model state's name, so the machine can move to
				// the state matching the model.
				FiniteStateMachine.Event("model_" + squadron.State.ToString());
				UpdateShipCount();
				isInitialized = true;
				HideRangedTarget();
				shieldViz.Init(_squadron);
				Squadron.attributes.OnModifierAdded += OnSquadronModifierAddedCb;
				Squadron.attributes.OnModifierRemoved += OnSquadronModifierRemovedCb;
				ApplyTeamColor();
			}

			/// <summary>
			/// Maps a modifier key to an effect key. Stun with the Freeze subkey maps to freeze,
			/// and Stun with any other subkey maps to stun. Any key not handled here is returned
			/// lowercased, and ApplyEffect spawns nothing unless the result equals one of its
			/// cases.
			/// </summary>
			private string GetEffectKeyFromModifier(string _modifierKey, string _subKey)
			{
				if (_modifierKey == HcoAttributeModifierName.Stasis.ToString())
				{
					return STASIS_EFFECT;
				}
				if (_modifierKey == HcoAttributeModifierName.Stun.ToString())
				{
					if (_subKey == HcoAttributeModifierSubName.Freeze.ToString())
					{
						return FREEZE_EFFECT;
					}
					return STUN_EFFECT;
				}
				if (_modifierKey == HcoAttributeModifierName.Invincible.ToString())
				{
					return INVINCIBLE_EFFECT;
				}
				return _modifierKey.ToLowerInvariant();
			}

			/// <summary>
			/// The prefab id is looked up from configuration only when the key has no spawned
			/// instance yet. An unknown key, or a key already present, leaves the id null, so
			/// nothing spawns. New instances are parented to this transform at its position.
			/// </summary>
			private void ApplyEffect(string _effectKey)
			{
				string fxPrefabId = null;
				if (!spawnedEffects.ContainsKey(_effectKey))
				{
					switch (_effectKey)
					{
					case "stasis":
						fxPrefabId = GameConfig.Configuration.FightConfiguration.HcoAbilities.StatisFXPrefabId;
						break;
					case "freeze":
						fxPrefabId = GameConfig.Configuration.FightConfiguration.FreezeFXPrefabId;
						break;
					case "stun":
						fxPrefabId = GameConfig.Configuration.FightConfiguration.StunFXPrefabId;
						break;
					case "invincible":
						fxPrefabId = GameConfig.Configuration.FightConfiguration.InvincibleFXPrefabId;
						break;
					case "teslaDOT":
						fxPrefabId = GameConfig.Configuration.FightConfiguration.TeslaDotFXPrefabId;
						break;
					}
				}
				if (fxPrefabId != null)
				{
					GameObject effect = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, fxPrefabId, null).InstantiateIn(base.transform, base.transform.position, Quaternion.identity);
					spawnedEffects[_effectKey] = effect;
				}
			}

			/// <summary>
			/// Does nothing when no instance is stored under the key.
			/// </summary>
			private void RemoveEffect(string _effectKey)
			{
				GameObject value;
				if (spawnedEffects.TryGetValue(_effectKey, out value))
				{
					UnityEngine.Object.Destroy(value);
					spawnedEffects.Remove(_effectKey);
				}
			}

			private void OnSquadronModifierAddedCb(HcoAttribute _attribute, AttributeModifier<HcoAttribute> _modifier)
			{
				string effectKeyFromModifier = GetEffectKeyFromModifier(_modifier.Key, _modifier.SubKey);
				ApplyEffect(effectKeyFromModifier);
			}

			private void OnSquadronModifierRemovedCb(HcoAttribute _attribute, AttributeModifier<HcoAttribute> _modifier)
			{
				// The effect is removed only once no modifier with the same key remains, so
				// overlapping modifiers keep a single effect alive until the last one goes.
				if (!Squadron.attributes.HasModifierFrom(_modifier.Key, null))
				{
					string effectKeyFromModifier = GetEffectKeyFromModifier(_modifier.Key, _modifier.SubKey);
					RemoveEffect(effectKeyFromModifier);
				}
			}

			private void OnSelectionChangedCb(ISelectable _selectable)
			{
				RefreshRangedTargetVisibility();
			}

			/// <summary>
			/// If Init never ran, Squadron is null and both unsubscribing and unregistering are
			/// skipped. The bool cast uses Unity's liveness check on the player controller before
			/// deselecting this viz.
			/// </summary>
			protected virtual void OnDestroy()
			{
				if (Squadron != null)
				{
					Squadron.OnRemove -= OnRemoveCb;
					Squadron.OnSelectionChanged -= OnSelectionChangedCb;
					Squadron.OnHoveredChanged -= OnHoveredChangedCb;
					Squadron.OnBeingJammed -= OnBeingJammed;
					Squadron.OnBeingUnjammed -= OnBeingUnjammed;
					Squadron.OnHasActionPendingChanged -= OnHasActionPendingChangedCb;
					Squadron.OnLifeChanged -= OnLifeChangedCb;
					Squadron.attributes.OnModifierAdded -= OnSquadronModifierAddedCb;
					Squadron.attributes.OnModifierRemoved -= OnSquadronModifierRemovedCb;
					if (Squadron.RangedWeapon != null)
					{
						Squadron.RangedWeapon.OnProjectileCreated -= OnWeaponProjectileCreated;
					}
				}
				if ((bool)PlayerController.Instance && selected)
				{
					PlayerController.Instance.DeselectSelectable();
				}
				if (Squadron != null)
				{
					Squadron.UnRegisterFromStateMachineProvider(this, false);
				}
			}

			/// <summary>
			/// When the squadron died and a battlefield exists, each ship runs DestroyShip, an
			/// explosion may spawn, and a death sound plays according to team. Any other removal
			/// destroys the ship objects immediately. In both cases this object is destroyed, which
			/// triggers OnDestroy.
			/// </summary>
			public void OnRemoveCb(IRemovableUpdatable _hco)
			{
				if (squadron.Life <= 0f && Battlefield.HasInstance)
				{
					foreach (HcoSquadronShipViz squadronShipViz in squadronShipVizList)
					{
						squadronShipViz.DestroyShip();
					}
					// Null when the team's battleship has no Boomer auxiliary system, and the
					// condition below checks for that.
					AuxiliarySystem boomer = Battlefield.Instance.GetBattleship(squadron.Team).BattleshipState.AuxiliarySystems.GetFirstOfType(AuxiliarySystemType.Boomer);
					// The explosion spawns for the Kamikaze ability, or for a DamageOnDeath
					// modifier whose source is that Boomer system.
					if (squadron.Abilities.Has(HcoAbilityName.Kamikaze) || (boomer != null && squadron.HasModifiersFrom(HcoAttributeModifierName.DamageOnDeath.ToString(), boomer)))
					{
						GameConfig.Definitions.Prefabs.Instantiate<Transform>("KamikazeExplosion", base.transform.parent, FightController.GetWorldPosition(Squadron.Position));
					}
					if (Team == Team.player)
					{
						WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightPlayerSquadronDie, base.gameObject);
					}
					else
					{
						WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightEnemySquadronDie, base.gameObject);
					}
				}
				else
				{
					foreach (HcoSquadronShipViz squadronShipViz in squadronShipVizList)
					{
						UnityEngine.Object.Destroy(squadronShipViz.gameObject);
					}
				}
				UnityEngine.Object.Destroy(base.gameObject);
			}

			public void OnBeingJammed()
			{
				criticalSprite.gameObject.SetActive(value: true);
			}

			public void OnBeingUnjammed()
			{
				criticalSprite.gameObject.SetActive(value: false);
			}

			/// <summary>
			/// Non-player squadrons are never movable through this interface, whatever the model
			/// says.
			/// </summary>
			bool IMovable.CanMove()
			{
				if (Team != Team.player)
				{
					return false;
				}
				return Squadron.CanMove();
			}

			void IMovable.MoveTo(HexCell _destination, bool _fromUser)
			{
				Squadron.MoveTo(_destination, _fromUser);
			}

			public void MovePath(IList<HexCell> _path, bool _fromUser = false)
			{
				squadron.MovePath(_path, _fromUser);
			}

			void IMovable.Chase(HexCellObject _hcoToChase)
			{
				Squadron.Chase(_hcoToChase);
			}

			private void OnHasActionPendingChangedCb(ISelectable _selectable)
			{
				if (OnHasActionPendingChanged != null)
				{
					OnHasActionPendingChanged(this);
				}
			}

			/// <summary>
			/// Ships are parented to _holder, not to this transform, and each is added to the list
			/// before its Init runs. The formation must return at least _shipCount positions. The
			/// first ship's projectile anchor, when present, becomes the skirmish weapon's source.
			/// </summary>
			public void CreateShips(int _shipCount, SquadronFormationType _formation, HcoSquadronShipViz _shipVizPrefab, Transform _holder)
			{
				List<Vector2> positions = _formation.GetPositions(_shipCount);
				for (int i = 0; i < _shipCount; i++)
				{
					HcoSquadronShipViz hcoSquadronShipViz = UnityEngine.Object.Instantiate(_shipVizPrefab, base.transform.position, base.transform.rotation, _holder);
					squadronShipVizList.Add(hcoSquadronShipViz);
					hcoSquadronShipViz.Init(this, positions[i], _formation);
					hcoSquadronShipViz.gameObject.name = Squadron.Name + "_ship" + i;
					if (i == 0 && Squadron.SkirmishWeapon != null && hcoSquadronShipViz.CacProjectileAnchor != null)
					{
						Squadron.SkirmishWeapon.source = new PositionTransform(hcoSquadronShipViz.CacProjectileAnchor);
					}
				}
			}

			private void UpdateHexPath()
			{
				// The path shows only for a player squadron that will move, and only while paused
				// or while it has moved and is hovered. In every other case it is hidden.
				if ((!Squadron.HasMoved() || !Squadron.Hovered) && !Battlefield.IsPaused || Squadron.Team != Team.player || !Squadron.WillMove())
				{
					hexPathUI.Hide();
					return;
				}
				ColorsConfiguration colorsConfiguration = GameConfig.Configuration.ColorsConfiguration;
				// Full primary color while paused and hovered, and the half color otherwise.
				if (Battlefield.IsPaused && Squadron.Hovered)
				{
					hexPathUI.UpdateColor(colorsConfiguration.PrimaryColor);
				}
				else
				{
					hexPathUI.UpdateColor(colorsConfiguration.PrimaryColorHalf);
				}
				hexPathUI.RefreshUnitIcon(Squadron.Definition.Icon);
				hexPathUI.RefreshPathTime(Squadron);
				hexPathUI.UpdatePath(Squadron.MainCell.Position, Squadron.CellsPath, Squadron.IsChasing, Squadron.TargetToChase, Team.player);
			}

			/// <summary>
			/// Compares wasMoving from the previous frame with the current path state. A start that
			/// was deferred during a pause plays first, once unpaused with a path. A fresh start
			/// while paused only sets the flag, and a stop plays the stop sound and clears the
			/// flag.
			/// </summary>
			private void TriggerMoveSoundEvent()
			{
				bool startsMoving = !wasMoving && squadron.HasAPathToFollow();
				bool hasPathToFollow = squadron.HasAPathToFollow();
				bool stopsMoving = wasMoving && !squadron.HasAPathToFollow();
				bool isPaused = Battlefield.HasInstance && Battlefield.IsPaused;
				if (shouldTriggerSoundAtPauseResume && hasPathToFollow && !isPaused)
				{
					StartMovementSound();
					shouldTriggerSoundAtPauseResume = false;
				}
				else if (startsMoving)
				{
					if (isPaused)
					{
						shouldTriggerSoundAtPauseResume = true;
						return;
					}
					StartMovementSound();
					shouldTriggerSoundAtPauseResume = false;
				}
				else if (stopsMoving)
				{
					StopMovementSound();
					shouldTriggerSoundAtPauseResume = false;
				}
			}

			private void StartMovementSound()
			{
				// These three tiers never overlap, so at most one assignment in each case below
				// takes effect.
				bool isHighQuantity = LifePercentage >= HIGH_QUANTITY_MIN_THRESOLD;
				bool isMediumQuantity = LifePercentage >= MEDIUM_QUANITITY_MIN_THRESOLD && LifePercentage < HIGH_QUANTITY_MIN_THRESOLD;
				bool isLowQuantity = LifePercentage < MEDIUM_QUANITITY_MIN_THRESOLD;
				WwiseEventLinkNames wwiseEventLinkNames = WwiseEventLinkNames.COMPONENT_LINK;
				switch (squadron.SquadronType)
				{
				case SquadronType.cruiser:
					if (isHighQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.CruiserMoveStartInHighQuantity;
					}
					if (isMediumQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.CruiserMoveStartInMediumQuantity;
					}
					if (isLowQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.CruiserMoveStartInLowQuantity;
					}
					break;
				case SquadronType.drone:
					if (isHighQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.DroneMoveStartInHighQuantity;
					}
					if (isMediumQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.DroneMoveStartInMediumQuantity;
					}
					if (isLowQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.DroneMoveStartInLowQuantity;
					}
					break;
				case SquadronType.fighter:
					if (isHighQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.FighterMoveStartInHighQuantity;
					}
					if (isMediumQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.FighterMoveStartInMediumQuantity;
					}
					if (isLowQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.FighterMoveStartInLowQuantity;
					}
					break;
				case SquadronType.frigate:
					if (isHighQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.FrigateMoveStartInHighQuantity;
					}
					if (isMediumQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.FrigateMoveStartInMediumQuantity;
					}
					if (isLowQuantity)
					{
						wwiseEventLinkNames = WwiseEventLinkNames.FrigateMoveStartInLowQuantity;
					}
					break;
				// Unknown and turret squadrons keep COMPONENT_LINK, so no start sound is requested
				// for them.
				case SquadronType.unknown:
				case SquadronType.turret:
					wwiseEventLinkNames = WwiseEventLinkNames.COMPONENT_LINK;
					break;
				default:
					// An enum value not handled above fails the assertion and keeps the default
					// link.
					Assert.IsFalse(condition: true, "this type of squadron doesn't exist :" + squadron.SquadronType);
					break;
				}
				// The play call is skipped when the chosen enum value is 0.
				if (wwiseEventLinkNames != 0)
				{
					PlayMovementSound(wwiseEventLinkNames);
				}
			}

			private void StopMovementSound()
			{
				WwiseEventLinkNames wwiseEventLinkNames = WwiseEventLinkNames.COMPONENT_LINK;
				switch (squadron.SquadronType)
				{
				case SquadronType.cruiser:
					wwiseEventLinkNames = WwiseEventLinkNames.CruiserMoveStop;
					break;
				case SquadronType.drone:
					wwiseEventLinkNames = WwiseEventLinkNames.DroneMoveStop;
					break;
				case SquadronType.fighter:
					wwiseEventLinkNames = WwiseEventLinkNames.FighterMoveStop;
					break;
				case SquadronType.frigate:
					wwiseEventLinkNames = WwiseEventLinkNames.FrigateMoveStop;
					break;
				case SquadronType.unknown:
				case SquadronType.turret:
					wwiseEventLinkNames = WwiseEventLinkNames.COMPONENT_LINK;
					break;
				default:
					Assert.IsFalse(condition: true, "this type of squadron doesn't exist :" + squadron.SquadronType);
					break;
				}
				if (wwiseEventLinkNames != 0)
				{
					PlayMovementSound(wwiseEventLinkNames);
				}
			}

			/// <summary>
			/// TriggerMoveSoundEvent must run before wasMoving is refreshed. The transform is
			/// rewritten only when it differs from the model. The stun effect follows IsDeactivated
			/// on every frame, whichever modifier spawned it, and the tesla effect follows
			/// IsReceivingDot.
			/// </summary>
			private void Update()
			{
				TriggerMoveSoundEvent();
				wasMoving = squadron.HasAPathToFollow();
				if (FightController.GetFightPosition(base.transform.position) != Squadron.Position || base.transform.localRotation != Squadron.Orientation)
				{
					base.transform.localRotation = Squadron.Orientation;
					base.transform.position = FightController.GetWorldPosition(Squadron.Position);
				}
				if (squadron.IsDeactivated)
				{
					ApplyEffect("stun");
				}
				else
				{
					RemoveEffect("stun");
				}
				if (IsReceivingDot())
				{
					ApplyEffect("teslaDOT");
				}
				else
				{
					RemoveEffect("teslaDOT");
				}
				UpdateHexPath();
				RefreshUnderAttackStatus();
				RefreshRangedTargetVisibility();
				ApplyTeamColor();
			}

			/// <summary>
			/// True when any object in the main cell is an HcoSpawned with positive damage per
			/// second. A null MainCell returns false.
			/// </summary>
			private bool IsReceivingDot()
			{
				if (Squadron != null)
				{
					if (Squadron.MainCell != null)
					{
						foreach (HexCellObject item in Squadron.MainCell)
						{
							if (item is HcoSpawned && (item as HcoSpawned).DamagePerSeconds > 0f)
							{
								return true;
							}
						}
					}
				}
				else
				{
					Assert.IsTrue(condition: false, "Squadron should never be null when receiving DoT");
				}
				return false;
			}

			private void HideRangedTarget()
			{
				rangeLine.gameObject.SetActive(value: false);
				rangeArrow.SetActive(value: false);
				rangeArrowStart.SetActive(value: false);
			}

			/// <summary>
			/// The line and both arrows are activated first, then hidden again when there is no
			/// ranged target.
			/// </summary>
			private void ShowRangedTarget()
			{
				rangeLine.gameObject.SetActive(value: true);
				rangeArrow.SetActive(value: true);
				rangeArrowStart.SetActive(value: true);
				if (Squadron.HasRangedTarget())
				{
					Vector3 targetPosition = (Squadron.HasRangedTarget() ? Squadron.CurrentRangedTarget.Position : Squadron.EngagedTargetHco.Position);
					// The arrow angle starts as atan2 in degrees and is then offset by ±90
					// according to which side the target is on. For a target to the right at the
					// same height, z = 0 + −90 = −90.
					float z = Mathf.Atan2(targetPosition.y - Position.y, targetPosition.x - Position.x) * 180f / (float)Math.PI;
					z = ((!(Position.y - targetPosition.y == 0f)) ? (z + Mathf.Sign(Position.y - targetPosition.y) * 90f) : (z + -90f));
					float distance = Vector3.Distance(Position, targetPosition);
					rangeLine.positionCount = trajectoryResolution;
					Vector3[] trajectoryPoints = GetTrajectoryPoints(Position, targetPosition, distance);
					rangeLine.SetPositions(trajectoryPoints);
					// Points the start arrow at the second trajectory point, which is along the
					// arc's first segment.
					rangeArrowStart.transform.LookAt(trajectoryPoints[1], FightController.GetBattlefieldUp());
					rangeArrow.transform.position = FightController.GetWorldPosition(targetPosition);
					rangeArrow.transform.localRotation = Quaternion.Euler(0f, 0f, z);
				}
				else
				{
					HideRangedTarget();
				}
			}

			public void RefreshUnderAttackStatus()
			{
				// Both under-attack markers show only while the battlefield is paused.
				if (Squadron.IsTargetedByEnemiesFromMelee() && Battlefield.IsPaused)
				{
					underAttackMele.SetActive(value: true);
				}
				else
				{
					underAttackMele.SetActive(value: false);
				}
				if (Squadron.IsTargetedByEnemiesFromRange() && Battlefield.IsPaused)
				{
					underAttackRanged.SetActive(value: true);
				}
				else
				{
					underAttackRanged.SetActive(value: false);
				}
			}

			/// <summary>
			/// The endpoints are fixed. Each interior point i is placed at i/resolution along the
			/// line, with z = −sin(i·π/resolution) × clamp01(distance − 0.84) × 0.5. With 11
			/// points, i = 5 and a distance of 2, that gives −sin(5π/11) × 1 × 0.5 ≈ −0.49. A
			/// distance of 0.84 or less leaves the line flat.
			/// </summary>
			private Vector3[] GetTrajectoryPoints(Vector3 startPoint, Vector3 endPoint, float _distance)
			{
				Vector3[] trajectoryPoints = new Vector3[trajectoryResolution];
				trajectoryPoints[0] = FightController.GetWorldPosition(startPoint);
				trajectoryPoints[trajectoryResolution - 1] = FightController.GetWorldPosition(endPoint);
				float pointCount = trajectoryResolution;
				float angleStep = 180f / pointCount * ((float)Math.PI / 180f);
				for (int i = 1; i < trajectoryResolution - 1; i++)
				{
					Vector3 pointOnLine = Vector3.Lerp(startPoint, endPoint, (float)i / (float)trajectoryResolution);
					Vector3 arcedPoint = new Vector3(pointOnLine.x, pointOnLine.y, (0f - Mathf.Sin(angleStep * (float)i)) * Mathf.Clamp01(_distance - 0.84f) * 0.5f);
					trajectoryPoints[i] = FightController.GetWorldPosition(arcedPoint);
				}
				return trajectoryPoints;
			}

			private void PlayMovementSound(WwiseEventLinkNames _movementSound)
			{
				// Asserts that a real link was chosen before triggering the Wwise event on this
				// game object.
				Assert.AreNotEqual(_movementSound, WwiseEventLinkNames.COMPONENT_LINK, "Move Sound was not correctly affected for " + base.gameObject.name);
				WwiseEventLinks.TriggerNamedLink(_movementSound, base.gameObject);
			}

			public void OnHoveredChangedCb(IHoverable _hoverable)
			{
				RefreshRangedTargetVisibility();
			}

			/// <summary>
			/// Called from Update and from the hover and selection callbacks. The target shows when
			/// the squadron is visible or belongs to the player, and is also hovered, selected or
			/// paused.
			/// </summary>
			public void RefreshRangedTargetVisibility()
			{
				if ((Squadron.IsVisible || Team == Team.player) && (Squadron.Hovered || selected || Battlefield.IsPaused))
				{
					ShowRangedTarget();
				}
				else
				{
					HideRangedTarget();
				}
			}

			private void OnWeaponProjectileCreated(Weapon _weapon, Projectile _projectile)
			{
				// Uses "rangedWeapon" when the projectile came from the ranged weapon, and
				// "skirmishWeapon" otherwise.
				string contextKey = ((!(_weapon == Squadron.RangedWeapon)) ? "skirmishWeapon" : "rangedWeapon");
				WwiseEventLinks.TriggerContextualLink(Squadron.Definition, contextKey);
			}
		}
    }

using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;



namespace CryingSuns.Fight
{

	/// <summary>
	/// A grid cell. It keeps its occupants in insertion order and a queue of non-player units that
	/// left recently. Those departed units can still be hit until the action buffer time runs out.
	/// </summary>
	[Serializable]
	public class HexCell : IWithPosition, IEnumerable<HexCellObject> {

		#region CONST
		public const float MOVE_DEFAULT_RISK_BY_CELL = 0.1f;
		/// <summary>
		/// This is an additive penalty, so a blocked cell stays reachable but costs far more than
		/// any risk. MoveTo detects it by checking the path cost against 99999, so keep the two
		/// values in step.
		/// </summary>
		public const float MOVE_BLOCKING_MOVE_COST = 99999f;
		#endregion

		#region EVENTS

		public UnityAction<HexCell, HexCellObject> OnHcoAdded;
		public UnityAction<Color> OnBlipRequested;
		public UnityAction<HexCell, HexCellObject> OnHcoRemoved;
		public UnityAction<HexCell, float> OnDamageDealt;
		public UnityAction<IncomingDanger> OnDangerChanged;
		public UnityAction<Weapon, bool> OnTargetedByWeaponChanged;
		public UnityAction<HexCell> OnRiskChanged;

		#endregion

		#region GETTER & SETTER

		IncomingDanger incomingDanger;

		public IncomingDanger IncomingDanger {
			get => incomingDanger;
			set {
				incomingDanger = value;
				OnDangerChanged?.Invoke(incomingDanger);
			}
		}

		// Usefull things
		public HexGrid Grid { get; private set; }
		public Coords Coords { get; private set; }
		public int Y => Coords.y; // also known as "Columns"
		public int X => Coords.x; // also known as "Rows"
		public Vector3 Position { get; private set; }
		public int CellIndex { get => cellIndex; } 
		#endregion

		#region RISKS
		public readonly CellRisks risks = new CellRisks();
		#endregion // RISKS

		#region FIELDS
		[SerializeField] int cellIndex;


		// Destination informations
		public int destinationCountForPlayer;
		public int destinationCountForEnemy;

		#endregion // FIELDS

		#region HCO GESTION
		// Things that are one or were in this case
		[NonSerialized] List<HexCellObject> occupants = new List<HexCellObject>();

		public struct PreviousOccupant {
			public HexCellObject occupant;
			public float lastPresenceTime;
			/// <summary>
			/// This uses scaled Time.time, so the window stops running while the time scale is
			/// zero.
			/// </summary>
			public bool IsInBufferTime() {
				float bufferTime = GameConfig.Configuration.FightConfiguration.ActionBufferTime;
				return Time.time - lastPresenceTime < bufferTime;
			}
			/// <summary>
			/// Lets a buffered entry be passed wherever a HexCellObject is expected.
			/// </summary>
			public static implicit operator HexCellObject(PreviousOccupant d) => d.occupant;
		}

		// Things that were in this case and that is still being processing
		[NonSerialized] Queue<PreviousOccupant> previousOccupants = new Queue<PreviousOccupant>();
		#endregion HCO GESTION

		#region CONSTRUCTOR AND DESTRUCTOR
		public HexCell(int _x, int _y, HexGrid _grid) {
			Coords = new Coords(_x, _y);
			Grid = _grid;
			cellIndex = Grid.IndicesToSingleIndex(X, Y);
			Position = (Vector3) Grid.GetCellPosAt(cellIndex);
			risks.OnRiskChanged += OnRiskChangedCb;
		}

		~HexCell() {
			if (risks != null)
				risks.OnRiskChanged -= OnRiskChangedCb;
		}
		#endregion

		#region OTHER
		public void RequestBlip(Color _color) {
			OnBlipRequested?.Invoke(_color);
		}

		void OnRiskChangedCb() {
			OnRiskChanged?.Invoke(this);
		}

		public void ToggleTargetWithWeapon(Weapon _weapon, bool _target) {
			OnTargetedByWeaponChanged?.Invoke(_weapon, _target);
		}
		#endregion


		#region PATHING

		public List<HexCell> GetShortestPathTo(HexCell _dest, Team _team) {
			return Grid.GetShortestPathBetween(this, _dest, _team);
		}

		// CONST MOVE
		// Returns the cost of movement from this cell to one of its neighbor.
		public float GetMoveCost(Team _team, float _riskFactor = 1) {
			// Example: risk 2 with factor 1 costs 0.1 + 2 = 2.1. The same cell while blocked costs
			// 99999 + 2.1.
			float cost = MOVE_DEFAULT_RISK_BY_CELL + GetRiskFor(_team) * _riskFactor;
			if (IsBlockingFor(_team)) cost += MOVE_BLOCKING_MOVE_COST;
			return cost;
		}

		public float FillWithSafestPathBetween(List<HexCell> _pathToFill, HexCell _dest, Team _team) {
			return Grid.FillWithPathBetween(this, _dest, _pathToFill, 1f, _team: _team);
		}
		#endregion PathFinding

		#region Cell MANAGEMENT
		public override string ToString() {
			return "HexCell_" + X + "_" + Y;
		}

		#region DAMAGES

		public bool HasAbsorber() {
			return GetFirstDamageAbsorber() != null;
		}

		/// <summary>
		/// Returns the first occupant able to "block" damages.
		/// </summary>
		public HexCellObject GetFirstDamageAbsorber() {
			HexCellObject occupant = null;
			// The first match in occupant order wins. Units inserted with _first (SetPosition) are
			// checked before the others.
			foreach (HexCellObject hco in GetOccupants())
				if (hco.AbsorbDamages) {
					occupant = hco;
					break;
				}
			return occupant;
		}


		/// <summary>
		/// Inflict damages to every occupant, active cell and passive cell,
		/// depending on their armor.
		/// Returns true if at least one target is deadded
		/// </summary>
		public bool ReceiveDamage(float _damages, IDamageSource _damageSource = null) {

			bool killedSomething = false;

			// Assault of visible targets
			foreach (HexCellObject occupant in GetOccupants()) {
				// && binds tighter than ||, so armour is bypassed when the source pierces or the
				// occupant is unarmoured. A null source never pierces.
				bool bypassArmor = _damageSource != null && _damageSource.IsAbleToPierceArmor || !occupant.isArmoured;

				// A projectile with modifiers still reaches TryReceiveDamages when its damage is
				// zero.
				bool forceNoEffect = _damageSource is Projectile && (_damageSource as Projectile).Data.HasModifiers;
				if (bypassArmor) {
					if (_damages > 0 || forceNoEffect)
						killedSomething = occupant.TryReceiveDamages(_damages, _damageSource) || killedSomething;
				}
				else if (occupant.isArmoured)
					Battlefield.Instance.RequireDisapearingText(occupant.Position, Tools.Internationalization.i18n.t("cs.fight.feedback.resist"), FeedbackColorType.Neutral);
				else
					Battlefield.Instance.RequireDisapearingText(occupant.Position, Tools.Internationalization.i18n.t("cs.fight.feedback.noeffect"), FeedbackColorType.Neutral);
			}

			// Assault of leaving targets
			foreach (PreviousOccupant previousOccupant in previousOccupants) {

				bool bypassArmor = _damageSource != null && _damageSource.IsAbleToPierceArmor || !previousOccupant.occupant.isArmoured;

				if (bypassArmor && previousOccupant.IsInBufferTime()) {
					if (_damages > 0)
						killedSomething = previousOccupant.occupant.TryReceiveDamages(_damages, _damageSource) || killedSomething;
				}
				else if (previousOccupant.IsInBufferTime()) {
					if (previousOccupant.occupant.isArmoured)
						Battlefield.Instance.RequireDisapearingText(previousOccupant.occupant.Position, Tools.Internationalization.i18n.t("cs.fight.feedback.resist"), FeedbackColorType.Neutral);
					else
						Battlefield.Instance.RequireDisapearingText(previousOccupant.occupant.Position, Tools.Internationalization.i18n.t("cs.fight.feedback.noeffect"), FeedbackColorType.Neutral);
				}
			}

			// Raised on every call, even when no occupant took damage.
			OnDamageDealt?.Invoke(this, _damages);
			return killedSomething;
		}
		#endregion DAMAGES

		#region PLCAEMENT

		public bool HasSpace() => HasSpaceFor(null);
		/// <summary>
		/// Moving allies never fill the cell. Only a visible, space-taking occupant that is
		/// stationary or not allied does. The first such occupant decides the result: true only if
		/// it is the asker itself. A null asker has no allies.
		/// </summary>
		public bool HasSpaceFor(HexCellObject _hcoLookingForSpace) {
			bool space = true;

			foreach (HexCellObject occupant in occupants) {
				bool isAlly = _hcoLookingForSpace != null && occupant.Team == _hcoLookingForSpace.Team;
				bool isVisible = isAlly || occupant.IsVisible;
				bool isStationary = !occupant.HasAPathToFollow();
				bool isSameHco = _hcoLookingForSpace == occupant;
				bool isTakingSpace = occupant.isTakingSpace;

				if ((isStationary || !isAlly)
					&& isVisible
					&& isTakingSpace) {
					space = isSameHco;
					break;
				}
			}

			return space;
		}
		/// <summary>
		/// Tells if any occupant is blocking for the given HCO.
		/// </summary>
		bool IsBlockingFor(
			HexCellObject _hcoLookingToGoThrough,
			Team _team,
			bool _useGivenTeam,
			bool _immobileOnly = false) {

			bool isBlocking = false;

			foreach (HexCellObject occupant in occupants) {

				bool isAlly = _useGivenTeam ? occupant.Team == _team : _hcoLookingToGoThrough != null && occupant.Team == _hcoLookingToGoThrough.Team;
				bool shieldTuerAlliedBattleShip = occupant is HcoBattleshipPart && (_hcoLookingToGoThrough == null || !_hcoLookingToGoThrough.IsUnDeploying());
				bool isVisible = isAlly || occupant.IsVisible;
				bool isOccupant = _hcoLookingToGoThrough != occupant;
				bool isEnemy = !isAlly || shieldTuerAlliedBattleShip;
				bool isBlockingOccupant = occupant.isBlocking;
				bool needImmobile = !_immobileOnly || occupant.BaseSpeed == 0;

				if (isVisible
					&& isOccupant
					&& isBlockingOccupant
					&& isEnemy
					&& needImmobile) {
					isBlocking = true;
					break;
				}
			}

			return isBlocking;
		}
		public bool IsBlockingFor(HexCellObject _hcoLookingToGoThrough) => IsBlockingFor(_hcoLookingToGoThrough, Team.none, false);

		public bool IsBlockingFor(Team _team) => IsBlockingFor(null, _team, true);
		/// <summary>
		/// A null asker with Team.none has no allies, so any visible blocking occupant counts.
		/// </summary>
		public bool IsBlocking() => IsBlockingFor(null, Team.none, false);
		public bool IsImmobileBlockingFor(HexCellObject _hcoLookingToGoThrough) => IsBlockingFor(_hcoLookingToGoThrough, Team.none, false, true);
		#endregion

		#region RISKS
		public void AddRisk(ITeamed _source, CellRiskType _type, float _amount) {
			risks.AddRisk(_source, _type, _amount);
		}
		public void RemoveRisksFrom(ITeamed _source) {
			risks.RemoveAllRisksFrom(_source);
		}
		public float GetRiskFor(Team _team, CellRiskType? _type = null) {
			return risks.GetRiskFor(_team, _type);
		}
		public bool IsHomeOf(Team _team) {
			// Integer division, so with NbCellX 9 the split is at 4. The middle row and column
			// count as home for both teams.
			if (_team == Team.enemy) return X >= Grid.NbCellX / 2 && Y <= Grid.NbCellY / 2;
			else return X <= Grid.NbCellX / 2 && Y >= Grid.NbCellY / 2;
		}
		#endregion // RISKS

		#region OCCUPANTS
		/// <summary>
		/// Tells if the cell has at least one occupant.
		/// </summary>
		public bool IsOccupied() {
			return occupants.Count > 0;
		}

		/// <summary>
		/// Adds an HCO if it was not already in reference and returns this cell.
		/// (CARE: should not be used for IHA HCO)
		/// </summary>
		public HexCell AddOccupant(HexCellObject _occupant, bool _first = false) {
			// Null and duplicate occupants are ignored, and no event fires for them.
			if (_occupant != null && !occupants.Contains(_occupant)) {
				if (_first) occupants.Insert(0, _occupant);
				else occupants.Add(_occupant);
				// Keeps the unit's occupiedCells in step with this cell's list. Both are always
				// updated together.
				_occupant.occupiedCells.Add(this);
				OnHcoAdded?.Invoke(this, _occupant);
			}
			return this;
		}

		/// <summary>
		/// Removes an HCO if it was referenced and returns this cell.
		/// (Care: should not be used for IHA HCO)
		/// </summary>
		public HexCell RemoveOccupant(HexCellObject _occupant) {
			if (occupants.Contains(_occupant)) {
				occupants.Remove(_occupant);
				_occupant.occupiedCells.Remove(this);
				// The unit enters the buffer before OnHcoRemoved fires, so handlers already see it
				// as a previous occupant.
				AddAndCleanPreviousOccupant(_occupant);
				OnHcoRemoved?.Invoke(this, _occupant);
			}
			return this;
		}

		// Clean "buffered" hco that are too old
		void CleanPreviousOccupant() {
			var bufferTime = GameConfig.Configuration.FightConfiguration.ActionBufferTime;
			// Entries are queued in removal-time order, so the scan stops at the first one still
			// inside the window.
			while (previousOccupants.Count > 0 && !previousOccupants.Peek().IsInBufferTime()) {
				previousOccupants.Dequeue();
			}
		}

		// Add the removed hco in the past occupants
		// At the same time, a check is done to remove every hco that are too old.
		void AddAndCleanPreviousOccupant(HexCellObject _occupant) {
			CleanPreviousOccupant();
			// No player unit in the buffers, as soon as they leave the cell, they don't care
			if (_occupant.Team != Team.player)
				previousOccupants.Enqueue(new PreviousOccupant() {
					occupant = _occupant,
					lastPresenceTime = Time.time,
				});
		}


		/// <summary>
		/// Tells if the cell contains no ally for the given team.
		/// </summary>
		public bool IsSafeTargetFor(Team _team) {
			foreach (HexCellObject occupant in occupants) {
				// An empty cell counts as a safe target.
				if (occupant.Team.IsAllyOf(_team))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Tells if an HCO is currently an occupant.
		/// </summary>
		public bool HasOccupant(HexCellObject _occupant) {
			return occupants.IndexOf(_occupant) >= 0;
		}

		/// <summary>
		/// Tells if there is any visible enemy occupant.
		/// </summary>
		public bool HasVisibleEnemyOccupant(Team _team) {
			return GetFirstVisibleEnemyOccupants(_team) != null;
		}

		/// <summary>
		/// Tells if the cell has a persisting HCO or not.
		/// </summary>
		public bool HasPersistingHco() {
			foreach (HexCellObject occupant in occupants) {
				// Exact type match, so subclasses of HcoSpawned do not count.
				if (occupant.GetType() == typeof(HcoSpawned))
					return true;
			}

			return false;
		}

		#region GETTER
		/// <summary>
		/// Returns the list of current occupants.
		/// </summary>
		public List<HexCellObject> GetOccupants() => occupants;

		/// <summary>
		/// Returns the first visible occupant of a team different than the given team.
		/// </summary>
		public HexCellObject GetFirstVisibleEnemyOccupants(Team _team, bool _attackableOnly = false, HexCellObject _preferedHco = null) {
			// Without a preferred unit, this returns the first match. With one, the scan
			// continues: the result is the preferred unit if it qualifies, otherwise the last
			// matching enemy.
			HexCellObject enemy = null;

			foreach (HexCellObject occupant in occupants) {
				bool attackableConstraint = !_attackableOnly || occupant.canBeAttacked;
				if (occupant.Team.IsEnemyOf(_team) && occupant.IsVisible && attackableConstraint) {
					enemy = occupant;
					if (_preferedHco == null)
						break;
					else if (_preferedHco == occupant)
						break;
				}
			}

			return enemy;
		}

		/// <summary>
		/// Returns the queue of buffered occupants
		/// </summary>
		public Queue<PreviousOccupant> GetBufferedOccupants() {
			// Expired entries are dropped before the queue is handed out.
			CleanPreviousOccupant();
			return previousOccupants;
		}
		/// <summary>
		/// Appends to _listToUse without clearing it first.
		/// </summary>
		public void AddPreviousOccupants(List<HexCellObject> _listToUse) {
			CleanPreviousOccupant();
			foreach (var prevOcc in previousOccupants)
				_listToUse.Add(prevOcc.occupant);
		}

		/// <summary>
		/// Returns the part of the battleship, if it is present
		/// </summary>
		public HexCellObject GetBattleshipPart() {
			foreach (HexCellObject occupant in occupants)
				if (occupant is HcoBattleshipPart)
					return occupant;
			return null;
		}
		#endregion GETTER

		#endregion OCCUPANTS

		#region NEIGHBORING

		public void FillWithNeighbors(List<HexCell> _neighbors, int _minDistIncluded = 1, int _maxDistIncluded = 1) {
			Grid.FillWithNeighbors(this, _neighbors, _minDistIncluded, _maxDistIncluded);
		}

		public bool DoOnNeighbors(
			HexGrid.ActionOnCell _logic,
			int _minDistIncluded = 1, int _maxDistIncluded = 1) {
			return Grid.DoOnNeighbors(this, _logic, _minDistIncluded, _maxDistIncluded);
		}

		public List<HexCellObject> FillWithHcoNeighbors(List<HexCellObject> _hcoNeighbors, int _minDistIncluded = 1, int _maxDistIncluded = 1) {
			return Grid.FillWithHcoNeighbors(this, _hcoNeighbors, _minDistIncluded, _maxDistIncluded);
		}

		public bool EveryHcoNeighbors(HexGrid.ActionOnHco _logic, int _minDistIncluded = 1, int _maxDistIncluded = 1) {
			return Grid.EveryHcoNeighbors(this, _logic, _minDistIncluded, _maxDistIncluded);
		}

		public bool AtLeastOneHcoNeighbour(HexGrid.ActionOnHco _logic, int _minDistIncluded = 1, int _maxDistIncluded = 1) {
			return Grid.AtLeastOneHcoNeighbour(this, _logic, _minDistIncluded, _maxDistIncluded);
		}

		public int Distance(HexCell _cell) {
			return HexGrid.Distance(this, _cell);
		}

		public bool IsNeighbor(HexCell _hc, int _minDistIncluded = 1) {
			// The pooled list must go back to the pool on every path out of this method.
			List<HexCell> neighbors = Pool<List<HexCell>>.Instance.Allocate();
			FillWithNeighbors(neighbors, _minDistIncluded);
			bool isNeighbor = neighbors.Contains(_hc);
			Pool<List<HexCell>>.Instance.Deallocate(neighbors);
			return isNeighbor;
		}

		public HexCell GetNearestWithSpace() {
			return Grid.GetNearestWithSpace(this);
		}

		public HexCell GetNearestWithSpaceFor(HexCell _from, HexCellObject _hco, bool _withoutRisks = false) {
			return Grid.GetNearestWithSpace(this, _from, _hco, _withoutRisks);
		}

		#endregion NEIGHBORING

		#region IEnumerable<HexCellObject> Members

		public IEnumerator<HexCellObject> GetEnumerator() => occupants.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => occupants.GetEnumerator();

		public bool HasBigAsteroid() {
			foreach(var hco in this) {
				if(hco is HcoAsteroidBig) return true;
			}
			return false;
		}

		public bool HasBattleshipPart(Team _team = Team.all) {
			foreach (var hco in this) {
				if (hco is HcoBattleshipPart) {
					// Team.all matches a part of any team.
					if (hco.Team == _team || _team == Team.all) return true;
				}
			}
			return false;
		}

		#endregion IEnumerable<HexCellObject> Members

		#endregion // Cell Management
	}
}

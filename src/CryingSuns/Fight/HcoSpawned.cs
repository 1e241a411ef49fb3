/*
 * Implements a temporary hex-cell object, built from an HcoSpawnedData definition, that can
 * damage, apply modifiers to and teleport other objects sharing its cell. On registration with a
 * cell it adds risk markers, damages the current occupants, subscribes to arrivals, and teleports
 * and modifies right away; each Update repeats modifiers, counts down its lifespan and ticks
 * damage over time. It asks to be removed when its lifespan runs out or when another HcoSpawned
 * sits earlier in its cell's occupant list. Cleanup unsubscribes and removes its risks before the
 * base class releases the cell.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
	public class HcoSpawned : HexCellObject, IDamageSource, IWithInfo
	{
		public const float DOT_DAMAGE = 1f;
		private HcoSpawnedData data;
		private IHcoSpawnedSource source;

		/// <summary>
		/// A lifespan of -1 never expires; a lifespan of 0 makes this true on the first check.
		/// </summary>
		public override bool ShouldBeRemoved
			=> (LifeSpanDurationTimer != -1f && LifeSpanDurationTimer <= 0f) || HasNewerHcoGenericOnMainCell();

		/// <summary>
		/// Teleporting fields use the space-instability texts with the distance filled in; other
		/// fields build their key from spawnedHcoKey.
		/// </summary>
		string IWithInfo.Name
		{
			get
			{
				if (HasTeleport)
				{
					return i18n.t("cs.environment.space-instability", "TELEPORT_DISTANCE", data.teleportDistance.ToString());
				}
				return i18n.t("cs.fight.hco.hover.spawned." + data.spawnedHcoKey + ".name");
			}
		}

		string IWithInfo.Info
		{
			get
			{
				if (HasTeleport)
				{
					return i18n.t("cs.environment.space-instability.description", "TELEPORT_DISTANCE", data.teleportDistance.ToString());
				}
				return i18n.t("cs.fight.hco.hover.spawned." + data.spawnedHcoKey + ".info", "TELEPORT_DISTANCE", data.teleportDistance.ToString());

			}
		}
		Sprite IWithInfo.Icon
			=> data.icon;

		public bool HasTeleport => data.teleportDistance > 0;
		public float LifeSpanDuration => data.hcoLifeSpan;
		public float LifeSpanDurationTimer { get; private set; }
		public float DamageDelay => 1f / DamagePerSeconds;
		public float DamageTimer { get; private set; }
		public float DamagePerSeconds => data.damagePerSec;
		bool IDamageSource.IsAbleToPierceArmor => data.isAbleToPierceArmor;
		bool IDamageSource.NoFieldDamage => false;
		/// <summary>
		/// Damage-over-time fields (positive damagePerSec) report true here.
		/// </summary>
		bool IDamageSource.NoBuffer => data.damagePerSec > 0f;
		float IDamageSource.HeatFactor => 1f;

		/// <summary>
		/// The object has no team and cannot be attacked; the blocking flag drives both blocking
		/// and space-taking. DamageTimer starts at a full delay, so the first tick comes one delay
		/// after spawning.
		/// </summary>
		public HcoSpawned(HcoSpawnedData _data, IHcoSpawnedSource _source = null)
			: base(Team.none, _data.spawnedHcoKey)
		{
			this.source = _source;
			data = _data;
			LifeSpanDurationTimer = LifeSpanDuration;
			DamageTimer = DamageDelay;
			isBlocking = _data.blocking;
			isTakingSpace = _data.blocking;
			canBeAttacked = false;
		}

		private void OnHcoAddedOnMyCellCb(HexCell _cell, HexCellObject _hco)
		{
			if (data.damagesUponEntering > 0f)
			{
				_hco.TryReceiveDamages(data.damagesUponEntering, this);
			}
		}

		public override bool AllowsPropagation()
		{
			return isBlocking || isTakingSpace;
		}

		/// <summary>
		/// Modifiers are reapplied every frame through ModifyOrAddModifier, so their durations keep
		/// getting refreshed while occupants stay.
		/// </summary>
		public override void Update(float _time)
		{
			base.Update(_time);
			AddModifiers();

			if (LifeSpanDuration != -1f)
			{
				LifeSpanDurationTimer -= _time;
			}

			// With 2 damage per second the delay is 0.5; a timer of 0.5 and a 1.2 s frame gives
			// -0.7, then -0.2, then 0.3, so two ticks of DOT_DAMAGE land on the cell. A
			// damagePerSec of 0 makes the delay infinite, so the timer stays infinite and never
			// ticks.
			DamageTimer -= _time;
			while (DamageTimer < 0)
			{
				MainCell.ReceiveDamage(DOT_DAMAGE, this);
				DamageTimer += DamageDelay;
			}

			TryTeleport();
		}

		/// <summary>
		/// Returns true only when the object was moved; this field itself and battleship parts are
		/// never moved.
		/// </summary>
		private bool TryTeleportHco(HexCellObject _hco, List<HexCell> _candidatesCellDest)
		{
			if (_hco != this)
			{
				if (_hco is HcoBattleshipPart == false)
				{

					// Picks a random cell in the ring that has room for the object and holds no
					// other teleporting field, so a moved object does not land on another
					// teleporter.
					_candidatesCellDest.ETryPickOneWithCondition(Battlefield.Instance.randomizer, out HexCell _cellRandomized, _hc => {

						bool _hasOtherTeleport = false;
						foreach (var _otherHCo in _hc)
						{
							if (_otherHCo is HcoSpawned _otherHCoSpawned && _otherHCoSpawned.HasTeleport)
							{
								_hasOtherTeleport = true;
								break;
							}
						}
						return _hc.HasSpaceFor(_hco) && _hasOtherTeleport == false;
					});
					// If no ring cell qualifies, any grid cell with room is accepted; if even that
					// fails the assertion fires and false is returned.
					if (_cellRandomized == null)
					{
						Battlefield.Instance.HexGrid.Cells.ETryPickOneWithCondition(Battlefield.Instance.randomizer, out _cellRandomized, _hc => _hc != null && _hc.HasSpaceFor(_hco));
					}

					if (_cellRandomized != null)
					{
						_hco.TeleportTo(_cellRandomized);
						return true;
					}
					Assert.IsFalse(true, "Unable to find a cell to teleport hco !");
				}

			}
			return false;
		}

		private void TryTeleport()
		{
			if (HasTeleport && Battlefield.HasInstance && MainCell != null)
			{
				// The pooled list must be returned with Free at the end of this block.
				var _allCellsCanBeTeleportedTo = PoolList<HexCell>.Reserve();
				// The outer bound is teleportDistanceMax only when it exceeds teleportDistance;
				// subtracting the range teleportDistance - 1 gabarit removes the inner cells from
				// the candidates.
				HexGabarit _parentGabarit = HexGabarit.GetNeighbourGabaritForRange(Mathf.Max(data.teleportDistanceMax, data.teleportDistance));
				HexGabarit _childGabarit = HexGabarit.GetNeighbourGabaritForRange(data.teleportDistance - 1);
				Battlefield.Instance.HexGrid.FillWithCellsUnderGabarit(_parentGabarit.Substract(_childGabarit), MainCell.Coords, _allCellsCanBeTeleportedTo);
				var _allHco = MainCell.GetOccupants();
				// Buffered occupants are only teleported when the field came from a projectile.
				if (source is Projectile)
				{
					foreach (var _occupant in MainCell.GetBufferedOccupants())
					{
						HexCellObject _hco = _occupant;
						TryTeleportHco(_hco, _allCellsCanBeTeleportedTo);
					}
				}

				for (int i = 0; i < _allHco.Count; i++)
				{
					HexCellObject _hco = _allHco[i];
					// Decrementing re-reads index i, which relies on a moved object dropping out
					// of the occupant list so the next one shifts into that slot.
					if (TryTeleportHco(_hco, _allCellsCanBeTeleportedTo))
					{
						i--;
					}
				}

				PoolList<HexCell>.Free(_allCellsCanBeTeleportedTo);
			}
		}

		private void AddModifiers()
		{
			if (this.data.modifiers != null)
			{
				var _occupants = this.MainCell.GetOccupants();
				foreach (var _hco in _occupants)
				{
					AddModifiersTo(_hco);
				}
				foreach (var _occupant in this.MainCell.GetBufferedOccupants())
				{
					HexCellObject _hco = _occupant;
					AddModifiersTo(_hco);
				}
			}
		}

		private void AddModifiersTo(HexCellObject _hco)
		{
			if (_hco != this)
			{
				foreach (var _modifier in data.modifiers)
				{
					if (_modifier.Duration > 0)
					{
						// Each modifier is keyed with this field as its source.
						_hco.ModifyOrAddModifier(_modifier.Key, this, _modifier.ModifiedAttribute, _modifier.Type, _modifier.Value, _modifier.Duration, _modifier.SubKey);
					}
					else
					{
						Assert.IsFalse(true, "HcoSpawned modifiers must have a duration: " + _modifier.Key + " on " + _modifier.ModifiedAttribute);
					}
				}
			}
		}

		public override string ToString()
		{
			return "HcoSpawned " + Id + " " + Team;
		}

		/// <summary>
		/// Get if there's a more recent HcoSpawned on MainCell.
		/// </summary>
		private bool HasNewerHcoGenericOnMainCell()
		{
			// More recent occupant is 0
			int _index = MainCell.GetOccupants().FindIndex(_occupant => _occupant == this);
			// FindIndex returns the first HcoSpawned; if that is this object the indices are equal
			// and false is returned, so only a different, earlier field counts.
			int _indexNewerHcoGeneric = MainCell.GetOccupants().FindIndex(_occupant => _occupant is HcoSpawned);
			return _indexNewerHcoGeneric != -1 && _indexNewerHcoGeneric < _index;//Newer = Lower
		}

		protected override void RegisterOnMainCell()
		{
			// Damage over time, entry damage and teleport each add their own risk; teleport uses a
			// fixed weight of 1.
			RegisterRisks();
			base.RegisterOnMainCell();
			if (MainCell != null)
			{
				if (data.damagesUponEntering > 0f)
				{
					// Occupants already present take entry damage here, while later arrivals are
					// handled by the OnHcoAdded callback subscribed below.
					foreach (var _hco in MainCell)
					{
						if (_hco != this)
						{
							_hco.TryReceiveDamages(data.damagesUponEntering, this);
						}
					}
				}
				MainCell.OnHcoAdded += OnHcoAddedOnMyCellCb;

				TryTeleport();
				AddModifiers();
			}
		}

		protected override void CleanMainCell()
		{
			if (MainCell != null)
			{
				// Unsubscribing and removing risks both need MainCell, so they run before the base
				// class clears it.
				MainCell.OnHcoAdded -= OnHcoAddedOnMyCellCb;
			}
			UnRegisterRisks();
			base.CleanMainCell();
		}

		private void RegisterRisks()
		{
			if (MainCell != null)
			{
				if (DamagePerSeconds > 0f)
				{
					MainCell.AddRisk(this, CellRiskType.DOT, DamagePerSeconds);
				}

				if (data.damagesUponEntering > 0f)
				{
					MainCell.AddRisk(this, CellRiskType.Other, data.damagesUponEntering);
				}
				if (data.teleportDistance > 0)
				{
					MainCell.AddRisk(this, CellRiskType.Other, 1f);
				}
			}
		}

		private void UnRegisterRisks()
		{
			if (MainCell != null)
			{
				MainCell.RemoveRisksFrom(this);
			}
		}

		public override void CleanUponRemoval()
		{
			UnRegisterRisks();
			base.CleanUponRemoval();
		}
	}
}

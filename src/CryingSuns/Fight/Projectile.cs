/*
 * Models a projectile that flies toward a target and resolves what happens when it arrives. Update
 * moves it by speed times elapsed time and calls Impact once it reaches the target's position.
 * Impact either hits a single unit (UnitImpact) or covers a gabarit of cells (CellImpact).
 * CellImpact applies modifiers and then either spawns sub-projectiles or damages each cell through
 * CellImpactAt. Chain propagation creates new projectiles aimed at neighboring cells; they all
 * share one alreadySpreadCells list and a shrinking iteration budget, and each is announced
 * through the weapon's NotifyProjectileCreation. Die only sets ShouldBeRemoved, and
 * CleanUponRemoval raises OnRemove.
 */
using System.Collections.Generic;
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tools.Audio;
using CryingSuns.UI;

namespace CryingSuns.Fight
{
    public class Projectile: IRemovableUpdatable, IUpdatable, ITeamed, IDamageSource, IWithPosition, IHcoSpawnedSource {

        /// <summary>
        /// Distance limit, in cells, between a HexCellObject target's current main cell and the
        /// cell it held at construction; Update drops the projectile without impact beyond it.
        /// </summary>
        public const int MAX_TARGET_DIST_FROM_INITIAL_CELL = 2;
        /// <summary>
        /// Starting chain budget; each spawned link receives one less, and a link with 0 left still
        /// damages but spawns nothing.
        /// </summary>
        public const int SPREAD_ITERATION_MAX = 10;
        /// <summary>
        /// Applied once to data.projectileSpeed on the first spread, so a speed of 20 becomes 2 for
        /// the chain links built from that data.
        /// </summary>
        public const float SPREAD_PROJECTILE_SPEED_FACTOR = 0.1f;

        public event UnityAction<IRemovableUpdatable> OnRemove;
        public event UnityAction<Projectile, Vector3> OnImpact;
        public event UnityAction<Projectile, Vector3, bool> OnHit;
        public event UnityAction<Projectile, HexCellObject> OnDamageDealt;

        public ProjectileData Data { get { return data; } }
        private ProjectileData data;
        public IWithPosition Target { get; private set; }
        public IWithPosition Source { get; private set; }
        public Vector3 Position { get; private set; }
        public bool ShouldBeRemoved { get; private set; }
        public float CreatedAt { get; private set; }
        /// <summary>
        /// Base damages times damageFactor, e.g. 10 × 1.5 = 15; MulitplyDamages scales the factor,
        /// so repeated calls compound.
        /// </summary>
        public float Damages { get { return data.damages * damageFactor; } }
        private float damageFactor;
        /// <summary>
        /// Falls back to Team.none when there is no weapon or the weapon has no owner.
        /// </summary>
        public Team Team {
            get {
                if ( WeaponOrigin == null || WeaponOrigin.Owner == null ) return Team.none;
                return WeaponOrigin.Owner.Team;
            }
        }
        public Weapon WeaponOrigin { get; private set; }
        public bool IsAbleToPierceArmor { get { return data.isAbleToPierceArmour; } }
        public bool NoFieldDamage { get { return data.noFieldDamage; } }
        public bool NoBuffer { get { return false; } }
        public float HeatFactor {
            get { return data.HeatFactor; }
        }

        /// <summary>
        /// Scales modifier durations and spawned hco lifespans; it is copied onto every chain and
        /// sub-projectile created here.
        /// </summary>
        public float effectDurationFactor = 1f;
        
        /// <summary>
        /// Starts at the source's position, so _source must be non-null; the target's main cell is
        /// recorded only for HexCellObject targets, which enables the drift check in Update.
        /// </summary>
        public Projectile(IWithPosition _source ,IWithPosition _target, ProjectileData _data, float _damageFactor, Weapon _weaponOrigin = null) {
            Assert.IsNotNull(_target, "Projectile target must not be null");
            Target = _target;
            Source = _source;
            data = _data;
            Position = _source.Position;
            damageFactor = _damageFactor;
            WeaponOrigin = _weaponOrigin;

            if ( _target is HexCellObject ) targetInitialCell = ((HexCellObject)_target).MainCell;
            CreatedAt = Time.time;
        }

        #region Pubic methods
        /// <summary>
        /// Only flags the projectile; actual removal is left to whatever polls ShouldBeRemoved.
        /// </summary>
        public void Die() {
            ShouldBeRemoved = true;
        }

        public void MulitplyDamages( float _factor ) {
            damageFactor *= _factor;
        }
        
        public void MulitplyHeatFactor( float _factor ) {
            data.HeatFactor *= _factor;
        }
        #endregion Public methods

        #region Chained Info
        private int spreadIterationLeft = SPREAD_ITERATION_MAX;
        private HexCell targetInitialCell;
        /// <summary>
        /// Null until the first spread; the same list instance is then handed to every link through
        /// SetupSpread, so all links of one chain skip cells already visited.
        /// </summary>
        private List<HexCell> alreadySpreadCells;

        /// <summary>
        /// True as soon as one occupant allows propagation; a cell with no occupants yields false.
        /// </summary>
        private bool IsCellOccupiedByPropagatingObject(HexCell _cell) {
            bool res = false;
            foreach (HexCellObject hco in _cell.GetOccupants()) {
                if ( hco.AllowsPropagation() ) {
                    res = true;
                    break;
                }
            }
            return res;
        }
        /// <summary>
        /// On the first call the visited list is created, seeded with the origin cell, and the
        /// speed is slowed. Links already own a list, so they never slow it again. Each neighbor at
        /// distance 1 qualifies when it holds a propagating occupant, has not been visited and
        /// holds no battleship part. Each qualifying neighbor gets a projectile aimed at it with
        /// one less budget. Example: a root with budget 10 creates links with 9, their links get 8,
        /// and so on down to 0.
        /// </summary>
        private void SpreadImpactFrom(HexCell _cell) {
            if ( alreadySpreadCells == null) {
                alreadySpreadCells = new List<HexCell>();
                alreadySpreadCells.Add(_cell);
                data.projectileSpeed *= SPREAD_PROJECTILE_SPEED_FACTOR;
            }
            if ( spreadIterationLeft > 0 ) {
                // Pooled list; it is returned at the end of this block.
                List<HexCell> neighbors = PoolList<HexCell>.Reserve();
                _cell.FillWithNeighbors(neighbors, 1);
                foreach (HexCell neighborCell in neighbors) {
                    if ( IsCellOccupiedByPropagatingObject(neighborCell) && ! alreadySpreadCells.Contains(neighborCell) && ! neighborCell.HasBattleshipPart(Team.all) ) {
                        // chain reaction !
                        if ( Target != null ) {
                            // Marking the cell before building the link keeps sibling neighbors
                            // and later links from targeting it again.
                            alreadySpreadCells.Add(neighborCell);
                            Projectile p = new Projectile(this, neighborCell, data, damageFactor, WeaponOrigin);
                            p.effectDurationFactor = effectDurationFactor;
                            p.SetupSpread(spreadIterationLeft - 1, alreadySpreadCells);
                            // WeaponOrigin is dereferenced here, so chain spreading needs a
                            // weapon-owned projectile.
                            WeaponOrigin.NotifyProjectileCreation(p);
                        } else {
                            Assert.IsNotNull(Target, "Projectile without a target will cause a crash");
                        }
                    }
                }
                PoolList<HexCell>.Free(neighbors);
            }
        }
        /// <summary>
        /// Must run before the new projectile could spread itself; the assertion catches a
        /// projectile that already owns a visited list.
        /// </summary>
        private void SetupSpread(int _spreadIterationLeft, List<HexCell> _alreadySpreadCells) {
            Assert.IsNull(alreadySpreadCells, "alreadySpreadCells must be null when setting up spread data");
            alreadySpreadCells = _alreadySpreadCells;
            spreadIterationLeft = _spreadIterationLeft;
        }
        #endregion Chained Info


        #region Impact
        /// <summary>
        /// Both branches are followed by Die, so every impact flags the projectile for removal.
        /// </summary>
        public void Impact() {
            // Either impacts efficiency cells - as a gabarit - or a single unit
            if ( data.damageUnitOnly ) {
                UnitImpact();
            } else {
                CellImpact();
            }
            Die();
        }
        /// <summary>
        /// The squadron bonus applies only when both attacker and target are squadrons and the
        /// attacker's type is strong against the target's. For example, 10 damages with a factor of
        /// 1.5 gives 15. A damage absorber in the target's main cell takes the hit first; otherwise
        /// the target does. OnImpact fires even when the target is not a HexCellObject.
        /// </summary>
        private void UnitImpact() {
            if ( ! Battlefield.HasInstance ) {
                Assert.IsTrue(Battlefield.HasInstance, "Battlefield should exist when trying to unitImpact");
                return;
            }

            HexCellObject hco = Target as HexCellObject;
            float strongAgainstDamageFactor = 1f;
            if ( hco is HcoSquadron && WeaponOrigin.Owner is HcoSquadron ) {
                SquadronType attackerSquadron = (WeaponOrigin.Owner as HcoSquadron).SquadronType;
                SquadronType defenserSquadron = (hco as HcoSquadron).SquadronType;
                if ( attackerSquadron.StrongAgainst(defenserSquadron) ) {
                    strongAgainstDamageFactor = GameConfig.Configuration.FightConfiguration.StrongAgainstDamageFactor;
                }
            }

            if ( hco != null ) {
                float finalDamage = strongAgainstDamageFactor * Damages;
                HexCellObject damageAbsorver = hco.MainCell == null ? null : hco.MainCell.GetFirstDamageAbsorber();
                if ( damageAbsorver != null ) {
                    if ( damageAbsorver.TryReceiveDamages(finalDamage, this) ) NotifyOnDamageDealt(damageAbsorver);
                } else if ( finalDamage > 0f || data.HasModifiers  ) {
                    if ( hco.TryReceiveDamages(finalDamage, this) ) NotifyOnDamageDealt(hco);
                }
            }

            if ( OnImpact != null ) OnImpact(this, Position);
        }
        /// <summary>
        /// Used by UnitImpact only when TryReceiveDamages succeeds, while CellImpactAt calls it
        /// unconditionally.
        /// </summary>
        private void NotifyOnDamageDealt(HexCellObject _damagedHco) {
            if ( OnDamageDealt != null) {
                OnDamageDealt(this, _damagedHco);
            }
        }
        private void NotifyOnDamageDealt(List<HexCellObject> _damagedHcoList) {
            foreach ( HexCellObject hco in _damagedHcoList ) NotifyOnDamageDealt(hco);
        }
        /// <summary>
        /// Modifiers land only on objects whose shield is exactly 0; durations are scaled, e.g. 4 ×
        /// 0.5 = 2.
        /// </summary>
        private void AddProjectileModifiers(HexCellObject _hco) {
            if ( data.HasModifiers && _hco.CurrentShield == 0f) {
                foreach (HcoModifierData modifierData in data.projectileModifiers ) {
                    _hco.ModifyOrAddModifier(modifierData.Key, WeaponOrigin, modifierData.ModifiedAttribute, modifierData.Type, modifierData.Value, modifierData.Duration * effectDurationFactor, modifierData.SubKey);
                }
            }
        }
        /// <summary>
        /// Finds the cell under the target's position and expands the gabarit around it. Modifiers
        /// go to the current and buffered previous occupants of every covered cell. OnImpact then
        /// fires once at the impact cell, and each covered cell receives either a sub-projectile or
        /// a direct CellImpactAt. With onCellWithUnitsOnly set, empty cells are skipped.
        /// </summary>
        private void CellImpact() {
            Assert.IsFalse( data.gabarit.Empty, "Projectil Gabarit is Empty" );
            if ( Battlefield.HasInstance ) {
                HexCell impactCell = Battlefield.Instance.HexGrid.GetCellAt(Target.Position);
                if ( impactCell == null ) {
                    Assert.IsNotNull(impactCell, string.Format("Cell of impact for a projectile with target {0} and position {1} should never be null", Target.ToString(), Target.Position.ToString()));
                    return;
                }
                List<HexCell> cellsUnderGabarit = PoolList<HexCell>.Reserve();
                Battlefield.Instance.HexGrid.FillWithCellsUnderGabarit(data.gabarit, impactCell.Coords, cellsUnderGabarit);
                foreach( HexCell cell in cellsUnderGabarit ) {
                    foreach (HexCellObject hco in cell.GetOccupants()) {
                        AddProjectileModifiers(hco);
                    }
                    // Previous occupants recorded by the cell receive modifiers too, not only
                    // objects currently standing in it.
                    foreach (HexCell.PreviousOccupant lastOccupant in cell.GetBufferedOccupants()) {
                        HexCellObject hco = (HexCellObject)lastOccupant;
                        AddProjectileModifiers(hco);
                    }
                }
                if ( OnImpact != null ) OnImpact(this, impactCell.Position);

                if ( data.HasSubProjectile() ) {
                    foreach( HexCell cell in cellsUnderGabarit ) {
                        if ( ! data.onCellWithUnitsOnly || cell.GetOccupants().Count > 0 ) {
                            ProjectileData subProjData = data.GetSubProjectileData();
                            Projectile p = new Projectile(this, cell, subProjData, damageFactor, WeaponOrigin);
                            p.effectDurationFactor = effectDurationFactor;
                            // A speed of -1 marks an immediate sub-projectile: after registration
                            // it is set to speed 1 and stepped at 1/60 s until it flags itself, so
                            // its impact resolves before this loop moves on.
                            bool projectileIsImmediate = subProjData.projectileSpeed == -1f;
                            WeaponOrigin.NotifyProjectileCreation(p);
                            if ( projectileIsImmediate ) {
                                p.data.projectileSpeed = 1f;
                                while( !p.ShouldBeRemoved ) p.Update(1f / 60f);
                            }
                        }
                    }
                } else {
                    foreach( HexCell cell in cellsUnderGabarit ) {
                        if ( ! data.onCellWithUnitsOnly || cell.GetOccupants().Count > 0 ) {
                            CellImpactAt(cell);
                        }
                    }                
                }
            PoolList<HexCell>.Free(cellsUnderGabarit);
            }
        }
        /// <summary>
        /// Spawned objects are placed only on cells without battleship parts, with lifespan scaled,
        /// e.g. 6 × 0.5 = 3. A damage absorber takes the whole hit and always counts as damaged.
        /// Otherwise the cell's own ReceiveDamage result decides. Only a damaging hit can start an
        /// HcoChain spread.
        /// </summary>
        private void CellImpactAt(HexCell _cell) {
            if ( data.HasSpawnedHco() && !_cell.HasBattleshipPart(Team.all) ) {
                HcoSpawnedData hcoData = data.weaponHcoData;
                hcoData.hcoLifeSpan *= effectDurationFactor;
                HcoSpawned spawnedHco = new HcoSpawned(hcoData, this );
                spawnedHco.SetPosition(_cell);
                if ( Battlefield.HasInstance ) {
                    Battlefield.Instance.HcoCreated(spawnedHco);
                } else {
                    Assert.IsNotNull(Battlefield.Instance, "Battlefield should exist when creating a new battlefield element");
                }
            }

            bool damagedSomething = false;
            HexCellObject damageAbsorber = _cell.GetFirstDamageAbsorber();
            if ( damageAbsorber != null) {
                damageAbsorber.TryReceiveDamages(Damages, this);

                // The resist feedback appears only for a zero-damage hit carrying modifiers on a
                // cell holding exactly one occupant.
                if ( Damages == 0f && data.HasModifiers && _cell.GetOccupants().Count == 1 ) {
                    Battlefield.Instance.RequireDisapearingText(damageAbsorber.Position, i18n.t("cs.fight.feedback.resist"), FeedbackColorType.Neutral);
                }

                NotifyOnDamageDealt(damageAbsorber);
                damagedSomething = true;
            } else {
                damagedSomething = _cell.ReceiveDamage(Damages, this);
                // Every current occupant is reported, whether or not it actually took damage.
                NotifyOnDamageDealt(_cell.GetOccupants());
            }
            if ( data.propagationType == ProjectilePropagationType.HcoChain && damagedSomething ) SpreadImpactFrom(_cell);

            if ( OnHit != null ) OnHit(this, _cell.Position, damagedSomething);
        }
        #endregion Impact

        /// <summary>
        /// A target that started on a cell and is now being removed, or has moved more than 2 cells
        /// away, ends the projectile without impact. Otherwise it moves at most _time × speed
        /// toward the target's current position, e.g. 6 × 0.5 = 3 units. It impacts once within
        /// Mathf.Epsilon. With a speed of 0 it never arrives.
        /// </summary>
        public void Update(float _time) {
            if ( Target != null ) {
                // check initial target validity
                if ( targetInitialCell != null ) {
                    HexCellObject target = Target as HexCellObject;
                    if ( target != null ) {
                        bool targetTooFar = target.State != HcoState.beingRemoved && ( target.MainCell.Distance(targetInitialCell) > MAX_TARGET_DIST_FROM_INITIAL_CELL );
                        bool targetBeingRemoved = target.State == HcoState.beingRemoved;
                        if ( targetTooFar || targetBeingRemoved ) {
                            Die();
                            return;
                        }
                    }
                }

                Vector3 targetPosition = Target.Position;
                Position = Vector3.MoveTowards(Position, targetPosition, _time * data.projectileSpeed);
                if ( Vector3.Distance(Position, targetPosition) < Mathf.Epsilon ) Impact();
            } else {
                Die();
            }
        }

        /// <summary>
        /// Raises OnRemove; the visualization uses this to start dying and destroy itself.
        /// </summary>
        public void CleanUponRemoval() {
            if ( OnRemove != null ) OnRemove(this);
        }
    }

}

/*
 * Passive ability that rewards straight-line movement. It tracks the cells the owner entered in
 * one straight run, raises the owner's speed factor as the run lengthens, and rams the next cell
 * along the line when a move ends. OnMainCellChangedCb extends or restarts the run and refreshes
 * the speed. OnStateChangedCb deals the hit, scaled by how far the run had carried, then restarts
 * the run from the current cell. The damage pierces armor. hitDamageDone allows one hit per
 * completed move and is cleared by the next state change that is not one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    public class HcoAbilityBull : HcoAbility, IDamageSource
    {
        /// <summary>
        /// Holds the run's cells in entry order. Index 0 is the start used for acceleration, and
        /// the last two give the ram direction.
        /// </summary>
        private List<HexCell> straightLineCells = new List<HexCell>();

        private bool hitDamageDone;

        bool IDamageSource.IsAbleToPierceArmor => true;
        bool IDamageSource.NoFieldDamage => false;
        bool IDamageSource.NoBuffer => false;
        float IDamageSource.HeatFactor => 1;

        /// <summary>
        /// This is recomputed on each read from the current tier, and the cast throws if the
        /// definition is not a SquadronDefinition.
        /// </summary>
        private float bullDamages => GetBullDamages(hco.Tier, ((SquadronDefinition)hco.Definition).Type);

        public HcoAbilityBull(HexCellObject _hco) : base(HcoAbilityKind.Passive, HcoAbilityName.Bull, _hco) { }

        protected override void OnAbilityAdded()
        {
            hco.OnMainCellChanged += OnMainCellChangedCb;
            hco.OnStateChanged += OnStateChangedCb;
        }

        public static float GetBullDamages(int _tier, SquadronType _type)
        {
            HcoAbilitySettings settings = GameConfig.Configuration.FightConfiguration.HcoAbilities;
            List<float> currentDamagesList = null;
            // Picks the damage table for the squadron type; any other type asserts and returns 0.
            switch (_type)
            {
                case SquadronType.frigate:
                    currentDamagesList = settings.BullFrigateDamages;
                    break;
                case SquadronType.drone: 
                    currentDamagesList = settings.BullDroneDamages;
                    break;
                case SquadronType.fighter: 
                    currentDamagesList = settings.BullFighterDamages; 
                    break;
                default:
                    Assert.IsTrue(false, "Unimplemented GetBullDamages for " + _type);
                    break;
            }
            if (currentDamagesList != null)
            {
                // Tables are indexed by tier starting at 1, e.g. tier 2 reads element 1.
                return currentDamagesList[_tier - 1];
            }
            return 0;
        }
        
        private void OnStateChangedCb(ModelState<HcoState> _hco, HcoState _prev, HcoState _current)
        {
            // On removal the run is dropped and the speed bonus withdrawn, with no hit attempted.
            if (hco.State == HcoState.beingRemoved)
            {
                straightLineCells.Clear();
                hco.RemoveSpeedFactor(HcoAttributeModifierName.AbilityBull, this);
                return;
            }

            // A completed move means going from moving to idle or skirmish. Any other change
            // re-arms the hit below.
            bool movementCompleted = _prev == HcoState.moving && (_current == HcoState.idle || _current == HcoState.skirmish);
            // Damage is based on the run length before the run is reset below, e.g. acceleration
            // 0.6 and base damage 10 give Round(6) = 6.
            float damages = Mathf.Round(GetPercentAcceleration() * bullDamages);

            if (movementCompleted)
            {
                if (!hitDamageDone)
                {
                    // The direction comes from the last two run cells, so it must be read before
                    // the run is cleared at the end of this method.
                    HexCell nextCell = GetNextCellInStraightLine();
                    if (nextCell != null)
                    {
                        var hcoOnCell = nextCell.GetOccupants();

                        // A damage absorber on the target cell takes the hit instead of the
                        // occupants, and hitDamageDone is set only when something was actually
                        // hit.
                        if (nextCell.HasAbsorber())
                        {
                            nextCell.GetFirstDamageAbsorber().TryReceiveDamages(damages, this);
                            hitDamageDone = true;
                        }
                        else
                        {
                            // Every occupant whose team is not the player team is hit, while
                            // player units on that cell are spared.
                            foreach (var otherHco in hcoOnCell)
                            {
                                if (otherHco.Team != PlayerStatus.Team.player)
                                {
                                    otherHco.TryReceiveDamages(damages, this);
                                    hitDamageDone = true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                hitDamageDone = false;
            }
            

            if (movementCompleted)
            {
                // After a stop the run restarts from the current cell, so acceleration falls to
                // zero and the speed factor to its initial value.
                straightLineCells.Clear();
                straightLineCells.Add(hco.MainCell);
                UpdateSpeedFactor();
            }                
        }

        private HexCell GetNextCellInStraightLine()
        {
            HexCell nextCell = null;
            // At least two cells are needed. Cells at P1 then P2 give P2 + (P2 - P1), one step
            // further in the same direction.
            if (straightLineCells.Count >= 2)
            {
                var secondCell = straightLineCells[straightLineCells.Count - 1];
                var firstCell = straightLineCells[straightLineCells.Count - 2];
                var posToTarget = secondCell.Position + (secondCell.Position - firstCell.Position);
                nextCell = Battlefield.Instance.HexGrid.GetCellAt(posToTarget);
            }
            return nextCell;
        }

        private float GetPercentAcceleration()
        {
            var percentAcceleration = 0f;
            if (straightLineCells.Count > 0)
            {
                var settings = GameConfig.Configuration.FightConfiguration.HcoAbilities;
                // Acceleration is the distance from the run's first cell to the owner's position
                // divided by the configured distance, clamped to 0..1, e.g. 3 units over a setting
                // of 6 gives 0.5.
                percentAcceleration = Mathf.Clamp01(Vector3.Distance(straightLineCells[0].Position, hco.Position) / settings.BullAccelerationDistance);
            }
            return percentAcceleration;
        }

        private void UpdateSpeedFactor()
        {
            hco.RemoveSpeedFactor(HcoAttributeModifierName.AbilityBull, this);

            var settings = GameConfig.Configuration.FightConfiguration.HcoAbilities;
            // The factor moves linearly from the initial to the maximum setting with acceleration:
            // initial 1, maximum 2 and acceleration 0.25 give 1.25.
            var speedFactor = settings.BullInitSpeedFactor + GetPercentAcceleration() * (settings.BullMaxSpeedFactor - settings.BullInitSpeedFactor);
            hco.AddSpeedFactor(HcoAttributeModifierName.AbilityBull, this, speedFactor);
        }

        private void OnMainCellChangedCb(HexCellObject _hco, HexCell _previousCell)
        {
            if (_hco.MainCell != null)
            {
                // remove cell if redundant
                if (straightLineCells.IndexOf(_hco.MainCell) >= 0)
                {
                    // Re-entering any cell already in the run restarts the run from nothing.
                    straightLineCells.Clear();
                }

                // check if straight line ; yes it's just 3 points, no math involved
                if (straightLineCells.Count > 1)
                {
                    var pointA = straightLineCells[0].Position;
                    var pointB = straightLineCells[straightLineCells.Count - 1].Position;
                    var pointC = hco.MainCell.Position;
                    // This is twice the signed area of triangle A (run start), B (last cell), C
                    // (new cell) in x/y. E.g. A(0,0), B(1,0), C(2,0) give 0 and the run is kept,
                    // while C(2,1) gives 1 and the run restarts.
                    if (Mathf.Abs(pointA.x * (pointB.y - pointC.y) + pointB.x * (pointC.y - pointA.y) + pointC.x * (pointA.y - pointB.y)) >= 0.0001)
                    {
                        straightLineCells.Clear();
                    }
                }

                // The new cell is always added, so a restarted run begins with it alone.
                straightLineCells.Add(_hco.MainCell);
                UpdateSpeedFactor();
            }
            else
            {
                // Without a main cell the run ends, but the speed factor is left as last set.
                straightLineCells.Clear();
            }
        }

        protected override void OnAbilityRemoved()
        {
            hco.RemoveSpeedFactor(HcoAttributeModifierName.AbilityBull, this);
            hco.OnMainCellChanged -= OnMainCellChangedCb;
            hco.OnStateChanged -= OnStateChangedCb;
        }

        public override void Update(float _deltaTime)
        {
            // Adds nothing to the base, and as a Passive ability its timer never charges.
            base.Update(_deltaTime);
        }
    }
}

/*
 * Immobile, attackable tower on the all team that periodically stuns nearby enemies. The
 * constructor draws one delay between EMP_DELAY_MIN and EMP_DELAY_MAX from the battlefield
 * randomizer, so Battlefield.Instance must exist when a tower is built. Update accumulates time
 * and blasts whenever the delay is reached, and OnEmpBlasted tells listeners a blast happened.
 */
using CryingSuns.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    [System.Serializable]
    public class HcoEmpTower : HcoSquadron
    {
        public const float EMP_DELAY_MIN = 5f;
        public const float EMP_DELAY_MAX = 10f;

        public event UnityAction OnEmpBlasted;

        private float empTimer;
        private float empDelay;
        /// <summary>
        /// Charge progress toward the next blast, e.g. 3 s into a 6 s delay gives 0.5.
        /// </summary>
        public float ChargingPercent => empTimer / empDelay;

        public HcoEmpTower() : base("emp-tower", PlayerStatus.Team.all, "emp-tower", false)
        {
            canMove = false;
            isTakingSpace = true;
            isBlocking = true;
            canBeAttacked = true;
            Life = LifeMax;
            absorbDamages = false;

            empDelay = Battlefield.Instance.randomizer.Range(EMP_DELAY_MIN, EMP_DELAY_MAX);
        }

        public override void Update(float _deltaTime)
        {
            base.Update(_deltaTime);
            empTimer += _deltaTime;
            if(empTimer >= empDelay)
            {
                EmpBlast();
                // Subtracting keeps the overshoot so the interval does not drift, e.g. delay 6 and
                // timer 6.2 leave 0.2; at most one blast happens per call.
                empTimer -= empDelay;
            }
        }

        private void EmpBlast()
        {
            List<HexCellObject> toStun = PoolList<HexCellObject>.Reserve();
            MainCell.FillWithHcoNeighbors(toStun, 0, Definition.SpecialRange);
            foreach (var candidate in toStun)
            {
                if(candidate != this && IsEnemyOf(candidate))
                {
                    // Each enemy found within 0 to SpecialRange of the main cell is stunned, and
                    // the tower itself is skipped.
                    candidate.Stun(this, 3, HcoAttributeModifierSubName.Emp);
                }
            }
            PoolList<HexCellObject>.Free(toStun);
            OnEmpBlasted?.Invoke();
        }
    }
}

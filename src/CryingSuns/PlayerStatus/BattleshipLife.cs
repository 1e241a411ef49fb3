/*
 * Tracks a battleship's hull as a stack of parts, each with its own current and max life, where
 * index 0 is the base and higher indices sit on top. Damage and healing through ChangeBy apply to
 * the topmost part whose life exceeds LIFE_EPSILON, damage never spills into the part below, and
 * repairs refill a part above it. Damage, healing and repairs go through Decrease or Increase,
 * which raise OnLifeChange with the delta; breaking a part also raises OnHullPartDestroyed and
 * records the time. A separate list marks which part indices ignore battleship weapons, filled
 * from index 0 upward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using UnityEngine.UI;
using UnityEngine.Assertions;
using CryingSuns.Fight;

namespace CryingSuns.PlayerStatus
{
    [Serializable]
    public class BattleshipLife
    {
        /// <summary>
        /// Raised with a signed delta: negative for damage (clamped to the part's remaining life),
        /// positive for healing (the requested amount, not the clamped one), and 0 from
        /// SetMaxLifeToAllHullPart.
        /// </summary>
        public event UnityAction<BattleshipLife, float> OnLifeChange;
        /// <summary>
        /// Carries the index of the part that just broke.
        /// </summary>
        public event UnityAction<BattleshipLife, int> OnHullPartDestroyed;
        public event UnityAction OnImmunityStatusChanged;

        /// <summary>
        /// Life at or below this counts as broken; a part whose life falls into that band is
        /// snapped to exactly 0.
        /// </summary>
        public const float LIFE_EPSILON = .001f;
        /// <summary>
        /// Parallel to hullPartsLife: entry i is the cap for part i, and both lists must keep the
        /// same length.
        /// </summary>
        [SerializeField] private List<float> hullPartsMaxLife = new List<float>();
        [SerializeField] private List<float> hullPartsLife = new List<float>();

        /// <summary>
        /// Distinct module indices recorded by StoreDamagedHullModuleIndex; RepairHullPart drops
        /// the oldest one each time it restores a part.
        /// </summary>
        private List<int> destroyedVisualModuleIndex = new List<int>();

        /// <summary>
        /// Part indices that ignore battleship weapons; AddImmunityToBattleshipWeapon appends one
        /// past the last entry.
        /// </summary>
        private List<int> hullPartsImmuneToBattleshipWeapons = new List<int>();

        /// <summary>
        /// Time.time of the most recent part break; stays 0 until one breaks.
        /// </summary>
        private float lastHullPartBrokeAt;

        public List<int> DestroyedVisualModuleIndex
        {
            get
            {
                return destroyedVisualModuleIndex;
            }
        }

        /// <summary>
        /// Resets to a single base part at full life, discarding any extra parts; immunity and
        /// stored module indices are left as they are.
        /// </summary>
        public void Init(float _lifeMax)
        {
            hullPartsMaxLife = new List<float>() { _lifeMax };
            hullPartsLife = new List<float>() { _lifeMax };
        }

        /// <summary>
        /// Appends a part with zero life, then repairs the lowest broken part, which is the new one
        /// only when no earlier part was broken; e.g. with lives [10, 0], adding a bar of 5 refills
        /// index 1 to 10 and leaves the new part at 0.
        /// </summary>
        public void AddLifeBar(float _lifeMax)
        {
            hullPartsMaxLife.Add(_lifeMax);
            hullPartsLife.Add(0);
            RepairHullPart();
        }

        #region Immunity
        /// <summary>
        /// With no index, checks the current top part; if every part is broken that index is -1,
        /// which Add never puts in the list.
        /// </summary>
        public bool IsImmuneToBattleshipWeapons(int _hullPartModuleIndex = -1)
        {
            int hullPartIndex = _hullPartModuleIndex != -1 ? _hullPartModuleIndex : GetLastNonBrokenHullPartIndex();
            return hullPartsImmuneToBattleshipWeapons.Contains(hullPartIndex);
        }

        public void AddImmunityToBattleshipWeapon()
        {
            // Next index is one past the last added entry, or 0 for an empty list; e.g. entries
            // [0, 1] on a 3-part hull add 2, and a further call does nothing since 3 is out of
            // range.
            int battleshipArmorIndex = (hullPartsImmuneToBattleshipWeapons.Count > 0 ? hullPartsImmuneToBattleshipWeapons.ELastElement() : -1) + 1;
            if (battleshipArmorIndex < hullPartsLife.Count)
            {
                hullPartsImmuneToBattleshipWeapons.Add(battleshipArmorIndex);
                OnImmunityStatusChanged?.Invoke();
            }
        }

        public void RemoveImmunityToBattleshipWeapons(int? _hullPart = null)
        {
            // Without an argument the base part 0 loses its immunity; the event fires only if
            // something was removed.
            int hullPart = _hullPart ?? 0;

            if (hullPart < hullPartsLife.Count && hullPartsImmuneToBattleshipWeapons.Contains(hullPart))
            {
                hullPartsImmuneToBattleshipWeapons.Remove(hullPart);
                OnImmunityStatusChanged?.Invoke();
            }
        }

        /// <summary>
        /// Unlike the other immunity methods this raises no OnImmunityStatusChanged, so listeners
        /// keep their old display until another change.
        /// </summary>
        public void ClearImmunityToBattleshipWeapons()
        {
            hullPartsImmuneToBattleshipWeapons.Clear();
        }

        #endregion


        /// <summary>
        /// The ship lives as long as base part 0 has any positive life, whatever happens to the
        /// parts above it.
        /// </summary>
        public bool IsAlive()
        {
            // Safeguard
            if (hullPartsLife == null ||hullPartsLife.Count == 0)
            {
                Assert.IsTrue(hullPartsLife.Count > 0, "Battleship should have hull created when asking if it is alive");
                return false;
            }

            return hullPartsLife[0] > 0;
        }

        public bool IsLowLife()
        {
            // True only when no part above the base is intact and the base is under a third of its
            // max; Max(0, ...) folds the all-broken case (-1) into the base check, which then
            // reads 0 life.
            return Mathf.Max(0, GetLastNonBrokenHullPartIndex()) == 0 && GetHullPartLifePercent(0) < 0.33f;
        }

        /// <summary>
        /// Deals exactly the top part's remaining life, so it breaks that one part and fires the
        /// usual events.
        /// </summary>
        public void DestroyHullPart()
        {
            int index = GetLastNonBrokenHullPartIndex();
            if (index >= 0 && index < hullPartsLife.Count)
            {
                float life = hullPartsLife[index];
                Decrease(life);
            }
            else
                Assert.IsFalse(true, "Trying to destroy a hull part, but no hull part available");
        }

        /// <summary>
        /// Intact parts are refilled to the new cap, while broken parts keep 0 life so they stay
        /// broken.
        /// </summary>
        public void SetMaxLifeToAllHullPart(float _lifeMax)
        {
            for (int i = 0; i < hullPartsMaxLife.Count; i++)
            {
                hullPartsMaxLife[i] = _lifeMax;
                if (hullPartsLife[i] > LIFE_EPSILON)
                    hullPartsLife[i] = hullPartsMaxLife[i];
            }

            OnLifeChange?.Invoke(this, 0);
        }

        /// <summary>
        /// Scans downward from the highest index; returns -1 when every part is at or below
        /// LIFE_EPSILON.
        /// </summary>
        public int GetLastNonBrokenHullPartIndex()
        {
            int repairablePartIndex;
            for (repairablePartIndex = hullPartsLife.Count - 1; repairablePartIndex >= 0; repairablePartIndex--)
            {
                if (hullPartsLife[repairablePartIndex] > LIFE_EPSILON)
                {
                    break;
                }
            }

            return repairablePartIndex;
        }

        /// <summary>
        /// Counts parts above the top intact one; e.g. 4 parts with the top intact at 1 gives 4 - 1
        /// - 1 = 2, and with all broken the -1 makes it equal the part count.
        /// </summary>
        public int GetBrokenHullPartCount()
        {
            int nonBrokenPartIndex = GetLastNonBrokenHullPartIndex();
            return hullPartsLife.Count - nonBrokenPartIndex - 1;
        }

        public int GetNonBrokenHullPartCount()
        {
            int nonBrokenPartIndex = GetLastNonBrokenHullPartIndex();
            return nonBrokenPartIndex + 1;
        }

        /// <summary>
        /// The part just above the top intact one, or -1 when the top intact part is the highest
        /// index.
        /// </summary>
        public int GetFirstBrokenHullPartIndex()
        {
            int repairablePartIndex = GetLastNonBrokenHullPartIndex();
            if (repairablePartIndex < hullPartsLife.Count - 1)
                return repairablePartIndex + 1;
            return -1;
        }

        /// <summary>
        /// Scans from the highest index, so it returns the topmost part that is intact but below
        /// its max, or -1 when none is.
        /// </summary>
        public int GetFirstDamagedHullPartIndex()
        {
            int damagedPartIndex;
            for (damagedPartIndex = hullPartsLife.Count - 1; damagedPartIndex >= 0; damagedPartIndex--)
            {
                if (hullPartsLife[damagedPartIndex] >= LIFE_EPSILON && hullPartsLife[damagedPartIndex] < hullPartsMaxLife[damagedPartIndex])
                {
                    break;
                }
            }

            return damagedPartIndex;
        }

        /// <summary>
        /// Needs at least one intact part, since index -1 would make the list access throw. Damage
        /// beyond the part's life is discarded, not carried over; e.g. life 4 hit for 10 subtracts
        /// 4, breaks the part and reports -4.
        /// </summary>
        private bool Decrease(float _amount, IDamageSource _source = null)
        {
            int repairablePartIndex = GetLastNonBrokenHullPartIndex();

            bool wasPartDestroyed = false;
            float initialLife = hullPartsLife[repairablePartIndex];

            float amount = Mathf.Min(initialLife, _amount);
            float newLife = initialLife - amount;

            bool previousPartWasntKO = initialLife > LIFE_EPSILON;
            bool partIsKO = newLife <= LIFE_EPSILON;

            // The break event fires only on the transition from intact to broken, so a hit on a
            // part already inside the epsilon band is not a new break.
            if (previousPartWasntKO && partIsKO)
            {
                hullPartsLife[repairablePartIndex] = 0;
                wasPartDestroyed = true;
                lastHullPartBrokeAt = Time.time;

                if(OnHullPartDestroyed != null)
                {
                    OnHullPartDestroyed(this, repairablePartIndex);
                }
            }
            else
            {
                hullPartsLife[repairablePartIndex] = newLife;
            }

            if(OnLifeChange != null)
            {
                OnLifeChange(this, -amount);
            }

            return wasPartDestroyed;
        }

        /// <summary>
        /// Caps at the part's max but reports the requested amount, so OnLifeChange can carry more
        /// healing than was applied.
        /// </summary>
        private void Increase(int _index, float _amount)
        {
            float life = hullPartsLife[_index];
            float maxLife = hullPartsMaxLife[_index];
            hullPartsLife[_index] = Mathf.Min(maxLife, life + _amount);

            if(OnLifeChange != null)
            {
                OnLifeChange(this, _amount);
            }
        }

        /// <summary>
        /// Increase or decrease life by amount
        /// </summary>
        /// <param name="_amount"> Amount to change by (> 0 : increase, &lt;= 0 : decrease)</param>
        public bool ChangeBy(float _amount, IDamageSource _source = null)
        {
            bool wasPartDestroyed = false;
            // Zero falls to the damage branch, which changes nothing but still raises OnLifeChange
            // with a delta of 0.
            if (_amount > 0)
            {
                Increase(GetLastNonBrokenHullPartIndex(), _amount);
            }
            else
            {
                wasPartDestroyed = Decrease(Mathf.Abs(_amount), _source);
            }

            return wasPartDestroyed;
        }

        /// <summary>
        /// False when every part is broken; otherwise whether the top intact part is below its max.
        /// </summary>
        public bool CanBeIncreased()
        {
            int repairablePartIndex = GetLastNonBrokenHullPartIndex();
            if (repairablePartIndex >= 0)
            {
                float life = hullPartsLife[repairablePartIndex];
                float maxLife = hullPartsMaxLife[repairablePartIndex];

                return life < maxLife;
            }

            return false;
        }

        /// <summary>
        /// Brings back exactly one part, the lowest broken one, at full life, and plays the repair
        /// sound outside the menu scene.
        /// </summary>
        public void RepairHullPart()
        {
            int index = GetFirstBrokenHullPartIndex();
            if (index >= 0 && index < hullPartsLife.Count)
            {
                // Make sure we don't try to remove an empty list
                if (destroyedVisualModuleIndex.Count > 0)
                    destroyedVisualModuleIndex.RemoveAt(0);

                float max = hullPartsMaxLife[index];
                Increase(index, max);
                if (GameState.MainScene != SceneName.Menu)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.HullRepaired);
            }
        }

        public void RepairDamagedHullPart()
        {
            // Increase clamps the max-sized amount, so the chosen part ends exactly full.
            int repairablePartIndex = GetFirstDamagedHullPartIndex();
            if (repairablePartIndex >= 0 && repairablePartIndex < hullPartsLife.Count)
            {
                float max = hullPartsMaxLife[repairablePartIndex];
                Increase(repairablePartIndex, max);
                if(GameState.MainScene != SceneName.Menu)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.HullRepaired);
            }
        }

        public void StoreDamagedHullModuleIndex(int _intactModuleToDestroyIndex)
        {
            // Duplicates are ignored, so each module index is queued once.
            if (!destroyedVisualModuleIndex.Contains(_intactModuleToDestroyIndex))
            {
                destroyedVisualModuleIndex.Add(_intactModuleToDestroyIndex);
            }
        }

        public int GetHullPartCount()
        {
            return hullPartsLife.Count;
        }

        public float GetHullPartLife(int i)
        {
            return hullPartsLife[i];
        }

        public float GetHullPartLifePercent(int i)
        {
            // Ratio used by IsLowLife and the UI; a broken part reads 0.
            return hullPartsLife[i] / hullPartsMaxLife[i];
        }

        public float GetHullPartMaxLife(int i)
        {
            return hullPartsMaxLife[i];
        }

        /// <summary>
        /// Sums current life across all parts, broken ones adding 0.
        /// </summary>
        public float GetTotalHullLife()
        {
            float totalHullLife = 0;
            foreach (float life in hullPartsLife)
            {
                totalHullLife += life;
            }

            return totalHullLife;
        }

        public bool HasLostHullAfter(float _time)
        {
            // Compares against the last break time, so before any break this is true only for
            // _time at or below 0.
            return lastHullPartBrokeAt >= _time;
        }
    }
}

/*
 * Shows the enemy battleship's critical effects as a row of prefab icons. Init clears the holder
 * and subscribes to the enemy state's add and remove events. Each added effect creates an icon in
 * the holder, bound to the effect and to the enemy info popup. A removal drops the matching entry
 * from the tracking list, and OnDestroy unsubscribes.
 */
using CryingSuns.Tools;
using CryingSuns.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Responsible of  Counter spawning
    /// </summary>
    public class EnemyCriticalUIManager : MonoBehaviour
    {
        #region Fields
        [SerializeField] Transform enemyCriticalEffectUIHolder;
        [SerializeField] CriticalEffectUI criticalEffectUIPrefab;
        [SerializeField] UnitInfoPopupUI unitEnemiInfoPopupUI;

        List<CriticalEffectUI> criticalEffectsUI = new List<CriticalEffectUI>();
        BattleshipStateForFight enemyBattleshipStateForFight;

        #endregion Fields
        #region Functions
        #region Init/End
        public void Init(BattleshipStateForFight _enemyBattleshipStateForFight)
        {
            // Removes any icons already in the holder, so each Init starts with an empty row.
            HierarchyTools.DestroyChildren(enemyCriticalEffectUIHolder, 0, false, false);
            enemyBattleshipStateForFight = _enemyBattleshipStateForFight;

            // The manager subscribes but does not replay existing criticals, so only effects added
            // after Init get an icon.
            enemyBattleshipStateForFight.OnCriticalAdded += OnCriticalAddedCb;
            enemyBattleshipStateForFight.OnCriticalRemoved += OnCriticalRemovedCb;
        }
        #endregion Init/End
        #region Callbacks
        void OnCriticalAddedCb(BattleshipStateForFight _enemyBattleshipStateForFight, CriticalEffect _effect)
        {
            CriticalEffectUI _criticalEffectUi = Instantiate(criticalEffectUIPrefab, enemyCriticalEffectUIHolder);
            criticalEffectsUI.Add(_criticalEffectUi);
            // The icon is bound to its effect so the removal callback can find it again by
            // reference.
            _criticalEffectUi.Init(_effect);
            _criticalEffectUi.SetInfoPopupUI(unitEnemiInfoPopupUI);
        }
        void OnCriticalRemovedCb(BattleshipStateForFight _enemyBattleshipStateForFight, CriticalEffect _effect)
        {
            CriticalEffectUI _criticalEffectUI = null;
            // Scans the whole list, so the last entry whose effect matches is the one removed;
            // with no match Remove(null) is called.
            foreach (var _item in criticalEffectsUI)
            {
                if (_effect == _item.CriticalEffect)
                {
                    _criticalEffectUI = _item;
                }
            }
            criticalEffectsUI.Remove(_criticalEffectUI);
        }

        void OnDestroy()
        {
            // Unsubscribes so the state stops calling into this destroyed component.
            enemyBattleshipStateForFight.OnCriticalAdded -= OnCriticalAddedCb;
            enemyBattleshipStateForFight.OnCriticalRemoved -= OnCriticalRemovedCb;
        }

        #endregion Callbacks
        #endregion Functions
    }
}

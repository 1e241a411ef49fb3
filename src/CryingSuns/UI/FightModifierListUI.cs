/*
 * Rebuilds the list of fight modifiers from a FightDescriptor and returns the height the rows
 * take. It adds one row when the enemy is ready, one when the player is ready, and one for each
 * starting critical effect on either side. Each row is created from the prefab and filled through
 * FightModifierItemUI.Refresh.
 */
using UnityEngine;
using TMPro;

using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.PlayerStatus;
using CryingSuns.Fight;


namespace CryingSuns.UI
{
    public class FightModifierListUI : MonoBehaviour
    {
        [SerializeField] private FightModifierItemUI fightModifierItemUIPrefab = default(FightModifierItemUI);
        [SerializeField] private RectTransform itemHolder = default(RectTransform);

        public float RefreshFrom(FightDescriptor _fightDescriptor)
        {
            this.itemHolder.DestroyChildren();
            
            float uiHeightDeltaTotal = 0f;

            if (_fightDescriptor.EnemyIsReady)
            {
                AddFightModifier("icon-fight-ambushed", i18n.t("cs.fight.modifier.ambushed"), _isPositive: false);
                ++uiHeightDeltaTotal;
            }
            if (_fightDescriptor.PlayerIsReady)
            {
                AddFightModifier("icon-fight-ambushing", i18n.t("cs.fight.modifier.ambushing"), _isPositive: true);
                ++uiHeightDeltaTotal;
            }
            // Critical effects that start on the enemy help the player and are shown as positive;
            // the loop below shows effects on the player as negative.
            foreach (CriticalEffectType _effectType in _fightDescriptor.startingCriticalsEffectsForEnemy)
            {
                // The translated text has CRITIC_NAME filled in with the effect's translated name.
                string desc = i18n.t( "cs.fight.modifier.critic.enemy", new string[]{ "CRITIC_NAME", _effectType.GetTranslatedName() } );
                this.AddFightModifier( _effectType.GetIconPrefabKey(), desc, _isPositive:true );
                ++uiHeightDeltaTotal;
            }
            foreach (CriticalEffectType _effectType in _fightDescriptor.startingCriticalsEffectsForPlayer)
            {
                string desc = i18n.t("cs.fight.modifier.critic.player", new string[] { "CRITIC_NAME", _effectType.GetTranslatedName() });
                this.AddFightModifier(_effectType.GetIconPrefabKey(), desc, _isPositive: false);
                ++uiHeightDeltaTotal;
            }

            // This assumes every row is as tall as the prefab's sizeDelta.y. E.g. an ambush plus
            // two enemy criticals gives 3 rows, so a 40-unit prefab returns 120, and no modifiers
            // return 0.
            return uiHeightDeltaTotal * (this.fightModifierItemUIPrefab.transform as RectTransform).sizeDelta.y;
        }

        private void AddFightModifier(string _iconPrefabKey, string _description, bool _isPositive)
        {
            FightModifierItemUI spawnedModif = GameObject.Instantiate(fightModifierItemUIPrefab, this.itemHolder);
            spawnedModif.Refresh(_iconPrefabKey, _description, _isPositive);
        }
    }
}

/*
 * Models one critical status effect attached to a single room of a battleship during a fight,
 * along with its localized name and description. A subclass changes the ship state in Activate,
 * may advance a timer in Update, and undoes its change in Deactivate. The base Deactivate clears
 * the active flag, which makes the IRemovableUpdatable removal check report true. CleanUponRemoval
 * then raises OnRemove so that listeners such as the UI widget can let go of the effect. Effects
 * without a timer report a completion of -1, and timed subclasses raise OnTimerChanged through
 * TimerChanged whenever their progress moves.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
   #region BASE CLASS

   public abstract class CriticalEffect : IRemovableUpdatable 
   {
      public const int ENERGY_COST =  2;
      public readonly CriticalEffectType type;
      public readonly BattleshipRoom battleshipRoom;
      public readonly BattleshipStateForFight battleshipStateForFight;

      public event UnityAction<IRemovableUpdatable> OnRemove;
      public event UnityAction<CriticalEffect> OnTimerChanged;
      /// <summary>
      /// A negative value means the effect has no timer. Timed subclasses return a ratio of elapsed
      /// time to duration, and HasTimer is derived from the sign of that value.
      /// </summary>
      public virtual float TimerCompletion => -1;
      public bool HasTimer => TimerCompletion >= 0;
      /// <summary>
      /// Reports true as soon as Deactivate has run, because the base Deactivate clears isActive.
      /// </summary>
      bool IRemovableUpdatable.ShouldBeRemoved => !isActive;
      public PlayerStatus.Team Team => battleshipStateForFight.Team;

      private bool isActive = true;

      public CriticalEffect(BattleshipStateForFight _battleshipStateForFight, CriticalEffectType _type, BattleshipRoom _room)
      {
         type                    = _type;
         battleshipRoom          = _room;
         battleshipStateForFight = _battleshipStateForFight;
      }

      /// <summary>
      /// Subclasses call this after moving their timer so that subscribers such as CriticalEffectUI
      /// can refresh the completion fill from TimerCompletion.
      /// </summary>
      protected virtual void TimerChanged()
      {
         if (OnTimerChanged != null)
         {
            OnTimerChanged(this);
         }  
      }

      public virtual string GetIconPrefabKey()
      {
         return type.GetIconPrefabKey();
      }
      public virtual void   Activate  ()   { }
      public virtual void   Update    (float _time) { }
      /// <summary>
      /// Overrides call this first. If they skip it, the effect never reports that it should be
      /// removed.
      /// </summary>
      public virtual void   Deactivate() => isActive = false;
      /// <summary>
      /// Raises OnRemove with this effect. CriticalEffectUI handles that event by destroying its
      /// widget.
      /// </summary>
      public virtual void   CleanUponRemoval()    
      {
         if (OnRemove != null)
         {
            OnRemove(this);
         }   
      }

      public virtual object GetRelatedObject() => null;

      public string TranslatedName()
      {
         // Damage effects have one name per room, so the room enum value is appended to the key,
         // as in "cs.fight.critical.damages.Weapons". Every other type uses the shorter key.
         if (type == CriticalEffectType.damages)
         {
            return Tools.Internationalization.i18n.t($"cs.fight.critical.{type}.{battleshipRoom}");
         }

         return Tools.Internationalization.i18n.t($"cs.fight.critical.{type}");
      }

      public string TranslatedDescription()
      {
         if (type == CriticalEffectType.damages)
         {
            _ = GameConfig.Configuration.OfficerConfiguration;
            switch (battleshipRoom)
            {
               case BattleshipRoom.Squadrons: 
                  // A single squadron factor drives both the speed and the firing placeholders,
                  // because the damage effect applies it to speed and to both reload accelerations
                  // alike.
                  string squadronPercent  = Tools.FloatExtensions.EToAdditionalPercentStr(CriticalEffectDamages.SQUADRON_DOWN_FACTOR);
                  return Tools.Internationalization.i18n.t(string.Format($"cs.fight.critical.{type}.{battleshipRoom}.description"), "SPEED_PERCENT", squadronPercent, "FIRING_PERCENT", squadronPercent);
               
               case BattleshipRoom.Weapons:
                  // The weapon factor multiplies reload speed, so it is converted into a cooldown
                  // percentage before it is shown to the player.
                  float percentWithCooldownConverter =  Configuration.ConvertSpeedFactorToCooldownPercent(CriticalEffectDamages.WEAPON_DOWN_FACTOR);
                  string weaponPercent    = Tools.FloatExtensions.EToAdditionalPercentStr(percentWithCooldownConverter);
                  return Tools.Internationalization.i18n.t(string.Format($"cs.fight.critical.{type}.{battleshipRoom}.description"), "PERCENT", weaponPercent);
            
               // The hull variant has no numeric placeholders, matching the fact that the damage
               // effect applies no modifier for the hull.
               case BattleshipRoom.Hull:
                  return Tools.Internationalization.i18n.t(string.Format($"cs.fight.critical.{type}.{battleshipRoom}.description"));
               
               // Rooms without a description trip the assertion and fall back to a fixed
               // placeholder text.
               default:
                  Assert.IsTrue(false, $"Unimplemented");
                  return "not translated";
            }
         }
         else if (type == CriticalEffectType.fire)
         {
            // The fire text is filled from the configured propagation delay and the fire class
            // constants for damage per tick and the per-room cap.
            return Tools.Internationalization.i18n.t(string.Format($"cs.fight.critical.{type}.description"), "DELAY", GameConfig.Configuration.FightConfiguration.FirePropagationDelay.ToString(), "DAMAGES", CriticalEffectFire.FIRE_DAMAGES.ToString(), "FIRE_EFFECT_MAX_QTY", CriticalEffectFire.MAX_EFFECTS.ToString());
         }

         // Types other than damages and fire, such as breach, use a plain description key with no
         // placeholders.
         return Tools.Internationalization.i18n.t(string.Format($"cs.fight.critical.{type}.description"));
      }
   }
   #endregion

}

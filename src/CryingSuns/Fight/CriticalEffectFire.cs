/*
 * Models a spreading fire in a room. While a fire burns, only the instance the ship reports as the
 * first of its type advances a timer, slowed by a configured factor when a support dock is
 * deployed in the room. When the timer expires, the ship takes FIRE_DAMAGES for each fire in that
 * room. Unless that destroys the hull or the ship has the weapon-immunity auxiliary system,
 * another fire is tried, either in the room chosen by the ship's own room-less overload or in the
 * same room. Activating a new fire pushes back the timers of the fires already burning.
 */
using UnityEngine;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
   #region Fire
   public class CriticalEffectFire : CriticalEffect 
   {
      public const int MAX_EFFECTS = 3;
      public const int FIRE_DAMAGES = 6;
      /// <summary>
      /// The first cycle lasts 1.5 times the propagation delay. For example, with a delay of 10 the
      /// first cycle lasts 15 and each later cycle lasts 10.
      /// </summary>
      public const float INITIAL_DELAY_FACTOR = 1.5f;
      private float timer;
      private float timerDuration;

      public float PropagationDelay => GameConfig.Configuration.FightConfiguration.FirePropagationDelay;

      /// <summary>
      /// This ratio runs from 0 toward 1 and drives the widget's fill amount.
      /// </summary>
      public override float TimerCompletion => timer/timerDuration;

      public CriticalEffectFire(BattleshipStateForFight _battleshipStateForFight, BattleshipRoom _room) : base(_battleshipStateForFight, CriticalEffectType.fire, _room)
      {
         timerDuration = PropagationDelay * INITIAL_DELAY_FACTOR;
      }

      public override void Activate()
      {
         // Every fire in the ship's list, whatever its room, loses a quarter of this fire's
         // initial duration, clamped at 0. With a delay of 10, that quarter is 3.75, so a fire
         // timer at 8 drops to 4.25 and one at 2 drops to 0.
         foreach (CriticalEffect criticalEffect in battleshipStateForFight.criticalEffects)
         {
            if (criticalEffect.type == CriticalEffectType.fire)
            {
               (criticalEffect as CriticalEffectFire).timer = Mathf.Max(0, (criticalEffect as CriticalEffectFire).timer - timerDuration / 4);
            }
         }
      
      }

      public override void Update(float _time)
      {
         bool hasBattlefield = Battlefield.Instance != null;
         bool isActive = battleshipStateForFight.HasCriticalEffect(this);
         // Requiring the first-of-its-type check means only one fire instance advances the timer,
         // rather than every fire ticking at once.
         if (hasBattlefield && isActive && battleshipStateForFight.IsFirstOfItsType(this))
         {
            bool isRepairing = battleshipStateForFight.BattleshipState.GetFirstSupportDock((_dock) => _dock.State == DockState.deployed, battleshipRoom) != null;
            float coef = 1;
            // Any deployed support dock in this room scales time by the repair propagation factor.
            if (isRepairing)
            {
               coef = GameConfig.Configuration.FightConfiguration.FireBeingRepairedPropagationFactor;
            }
            

            timer += coef * _time; 
            if ( timer >= timerDuration)
            {
               int criticalEffectCount = battleshipStateForFight.GetCriticalEffectCount(CriticalEffectType.fire, battleshipRoom);
               // Damage scales with the number of fires in the room. For example, 3 fires deal 18
               // damage.
               bool hullDestroyed      = battleshipStateForFight.TakeDamages(FIRE_DAMAGES * criticalEffectCount);
               
               // A ship with the BattleshipWeaponImmunity auxiliary system takes the damage but
               // never spreads fire.
               bool inFrostCarrier = battleshipStateForFight.BattleshipState.HasAuxiliarySystemType(AuxiliarySystemType.BattleshipWeaponImmunity);

               if (hullDestroyed == false && inFrostCarrier == false)
               {
                  Assert.IsNotNull(Battlefield.Instance, "Battlefield.Instance should not be null");
                  if (Battlefield.Instance != null)
                  {
                     // When the randomizer's TestPercent check with 0.2 passes, the room-less
                     // overload picks where the new fire goes. Otherwise the fire spreads within
                     // this room.
                     if (Battlefield.Instance.randomizer.TestPercent(0.2f))
                     {
                        battleshipStateForFight.TryAddCriticalEffect(CriticalEffectType.fire);
                     }
                     else
                     {
                        battleshipStateForFight.TryAddCriticalEffect(battleshipRoom, CriticalEffectType.fire);
                     }
                  }  

                  // Only fires on the player's ship raise the propagation notification.
                  if (Battlefield.HasInstance && Team == PlayerStatus.Team.player)
                  {
                     Battlefield.Instance.RequireNotification(UI.NotificationType.FirePropagation);
                  }
               }
               // The overshoot is carried into the next cycle instead of being discarded. For
               // example, with a duration of 15 and a timer at 15.4, the next cycle starts at 0.4
               // and then lasts only the plain propagation delay.
               timer -= timerDuration;
               timerDuration = PropagationDelay;
            }

            // This is raised on every advancing tick, not only on expiry, so the widget fill moves
            // smoothly.
            TimerChanged();
         }
      }

      public static bool CanBeAddedTo(BattleshipStateForFight   _battleship, BattleshipRoom _room)
      {
         // Allows up to three fires per room, so a fourth fire in the same room is rejected.
         return _battleship.GetCriticalEffectCount(CriticalEffectType.fire, _room) < MAX_EFFECTS;
      }
   }

   #endregion
}

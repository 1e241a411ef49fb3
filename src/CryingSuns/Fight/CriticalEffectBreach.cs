/*
 * Breaches the squadron docks or the weapon docks of the ship while the effect is active, and
 * restores them when it is deactivated. Its CanBeAddedTo reports false for every ship and every
 * room.
 */
using CryingSuns.PlayerStatus;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
   #region Dock
   public class CriticalEffectBreach : CriticalEffect 
   {
      private const int MAX_EFFECTS = 1;

      public CriticalEffectBreach(BattleshipStateForFight _battleshipStateForFight, BattleshipRoom _room) : base(_battleshipStateForFight, CriticalEffectType.breach, _room)
      {
      }
      
      /// <summary>
      /// Returns false no matter which ship or room is passed in.
      /// </summary>
      public static bool CanBeAddedTo(BattleshipStateForFight   _battleship, BattleshipRoom _room)
      {
         return false;
      }
      
      public override void Activate()
      {
         base.Activate();

         // Only the Squadrons and Weapons rooms have docks to breach. Any other room trips the
         // assertion and changes nothing.
         switch (battleshipRoom)
         {
            case BattleshipRoom.Squadrons: 
               battleshipStateForFight.BreachSquadronDocks();
               break;
            case BattleshipRoom.Weapons: 
               battleshipStateForFight.BreachWeaponDocks();
               break;
            default:
               Assert.IsTrue(false, $"Unimplemented Damage critical for room {battleshipRoom}");
               break;
         }
      }

      public override void Deactivate()
      {
         // The base call comes first so the effect is flagged for removal even when the room falls
         // through to the asserting default.
         base.Deactivate();

         // This switch must stay in step with the one in Activate so that each breach is paired
         // with the matching unbreach for the same room.
         switch (battleshipRoom)
         {
            case BattleshipRoom.Squadrons: 
               battleshipStateForFight.UnBreachSquadronDocks();
               break;
            case BattleshipRoom.Weapons: 
               battleshipStateForFight.UnBreachWeaponDocks();
               break;
            default:
               Assert.IsTrue(false, $"Unimplemented Damage critical for room {battleshipRoom}");
               break;
         }
      }
   }
   #endregion
}

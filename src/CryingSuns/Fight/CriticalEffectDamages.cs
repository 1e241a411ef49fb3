/*
 * Applies a room-specific damage debuff. When activated it adds multiplicative attribute modifiers
 * to the ship's squadrons or weapons and registers this effect instance as their source.
 * Deactivate removes exactly those modifiers, matched by the same name and source. A Hull damage
 * effect applies nothing here. CanBeAddedTo allows at most one damage effect per room.
 */
using CryingSuns;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine.Assertions;
using UnityEngine.Events;
using CryingSuns.UITools;

namespace CryingSuns.Fight
{
   #region Dock
   public class CriticalEffectDamages : CriticalEffect 
   {
      private const int MAX_EFFECTS = 1;
      /// <summary>
      /// Multiplies the weapons' reload speed factor. For example, a factor of 1.0 becomes 0.715,
      /// so weapons reload at 71.5% of their normal speed.
      /// </summary>
      public const float WEAPON_DOWN_FACTOR   = 0.715f;
      /// <summary>
      /// Multiplies squadron speed and both reload accelerations. For example, a speed of 100 drops
      /// to 70.
      /// </summary>
      public const float SQUADRON_DOWN_FACTOR = 0.7f;

      public CriticalEffectDamages(BattleshipStateForFight _battleshipStateForFight, BattleshipRoom _room) : base(_battleshipStateForFight, CriticalEffectType.damages, _room)
      {
      }
      
      public static bool CanBeAddedTo(BattleshipStateForFight   _battleship, BattleshipRoom _room)
      {
         // With a cap of one, a second damage effect on a room that already has one is rejected. A
         // count of 0 passes and a count of 1 fails.
         return _battleship.GetCriticalEffectCount(CriticalEffectType.damages, _room) < MAX_EFFECTS;
      }
      
      public override void Activate()
      {
         base.Activate();

         switch (battleshipRoom)
         {
            case BattleshipRoom.Squadrons: 
               DebufSquadrons();
               break;
            case BattleshipRoom.Weapons: 
               DebufWeapons();
               break;
            // The hull variant has no modifier to apply. It exists only as a status and for its
            // description.
            case BattleshipRoom.Hull: 
               break;
            default:
               Assert.IsTrue(false, $"Unimplemented Damage critical for room {battleshipRoom}");
               break;
         }
      }

      public override void Deactivate()
      {
         // The base call comes first so the effect is marked inactive before its modifiers are
         // removed.
         base.Deactivate();

         switch (battleshipRoom)
         {
            case BattleshipRoom.Squadrons: 
               UndebufSquadrons();
               break;
            case BattleshipRoom.Weapons: 
               UndebufWeapons();
               break;
            case BattleshipRoom.Hull: 
               break;
            default:
               Assert.IsTrue(false, $"Unimplemented Damage critical for room {battleshipRoom}");
               break;
         }
      }

      /// <summary>
      /// All three modifiers share the same name and this instance as their source.
      /// UndebufSquadrons removes them by that pair, one attribute at a time.
      /// </summary>
      private void DebufSquadrons()
      {
         battleshipStateForFight.AddSquadronsModifier(HcoAttributeModifierName.SquadronCritical, this, HcoAttribute.Speed, AttributeModifierType.Multiply, SQUADRON_DOWN_FACTOR);
         battleshipStateForFight.AddSquadronsModifier(HcoAttributeModifierName.SquadronCritical, this, HcoAttribute.MeleeFireReloadTimeAcceleration, AttributeModifierType.Multiply, SQUADRON_DOWN_FACTOR);
         battleshipStateForFight.AddSquadronsModifier(HcoAttributeModifierName.SquadronCritical, this, HcoAttribute.RangedFireReloadTimeAcceleration, AttributeModifierType.Multiply, SQUADRON_DOWN_FACTOR);
      }
      private void UndebufSquadrons()
      {
         battleshipStateForFight.RemoveSquadronsModifiersFrom(HcoAttributeModifierName.SquadronCritical, this, HcoAttribute.Speed);
         battleshipStateForFight.RemoveSquadronsModifiersFrom(HcoAttributeModifierName.SquadronCritical, this, HcoAttribute.MeleeFireReloadTimeAcceleration);
         battleshipStateForFight.RemoveSquadronsModifiersFrom(HcoAttributeModifierName.SquadronCritical, this, HcoAttribute.RangedFireReloadTimeAcceleration);
      }

      /// <summary>
      /// The "weapon-critical" name must match the string used in UndebufWeapons exactly, or the
      /// modifier would stay on the weapons.
      /// </summary>
      private void DebufWeapons()
      {
         battleshipStateForFight.BattleshipState.AddWeaponsModifier("weapon-critical", this, WeaponAttributes.ReloadSpeedFactor, AttributeModifierType.Multiply, WEAPON_DOWN_FACTOR);
      }
      /// <summary>
      /// The removal call takes the attribute before the source, the reverse of the order used when
      /// the modifier is added.
      /// </summary>
      private void UndebufWeapons()
      {
         battleshipStateForFight.BattleshipState.RemoveWeaponsModifiersFrom("weapon-critical", WeaponAttributes.ReloadSpeedFactor, this);
      }
   }
   #endregion
}

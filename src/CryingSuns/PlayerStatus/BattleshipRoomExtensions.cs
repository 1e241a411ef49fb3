/*
 * Maps each BattleshipRoom to its per-room data: the support dock type, the dock type, the
 * critical recovery duration from the fight configuration, and the icon sprite. None returns a
 * neutral value, and any other unhandled room fails an assertion and returns the same neutral
 * value.
 */
using CryingSuns.Fight;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.PlayerStatus {
    public static class BattleshipRoomExtensions {
        public static DockType GetSupportDockType(this BattleshipRoom _room) {
            // The starting value is supportHull, so None and unhandled rooms also get supportHull,
            // the same as Hull.
            var dockType = DockType.supportHull;
            switch (_room) {
                case BattleshipRoom.Hull: dockType = DockType.supportHull; break;
                case BattleshipRoom.Squadrons: dockType = DockType.supportSquadron; break;
                case BattleshipRoom.Weapons: dockType = DockType.supportWeapon; break;
                case BattleshipRoom.None: break;
                default: Assert.IsFalse(true, $"Not implemented room for GetSupportDockType: {_room}"); break;
            }
            return dockType;
        }
        
        /// <summary>
        /// Only Squadrons and Weapons have a dock type, so Hull returns null just like None.
        /// </summary>
        public static DockType? GetDockType(this BattleshipRoom _room) {
            DockType? dockType = null;
            switch (_room) {
                case BattleshipRoom.Squadrons: dockType = DockType.squadron; break;
                case BattleshipRoom.Weapons: dockType = DockType.weapon; break;
                case BattleshipRoom.Hull:
                case BattleshipRoom.None: break;
                default: Assert.IsFalse(true, $"Not implemented room for GetSupportDockType: {_room}"); break;
            }
            return dockType;
        }

        public static float GetCriticalRecoveryDuration(this BattleshipRoom _room) {
            // Durations are read from the configuration on each call. None and unhandled rooms
            // give 0.
            float duration = 0;
            switch (_room) {
                case BattleshipRoom.Hull: duration = GameConfig.Configuration.FightConfiguration.HullCriticalRecoveryDuration; break;
                case BattleshipRoom.Squadrons: duration = GameConfig.Configuration.FightConfiguration.SquadronCriticalRecoveryDuration; break;
                case BattleshipRoom.Weapons: duration = GameConfig.Configuration.FightConfiguration.WeaponCriticalRecoveryDuration; break;
                case BattleshipRoom.None: break;
                default: Assert.IsFalse(true, $"Not implemented room for GetCriticalRecoveryDuration: {_room}"); break;
            }
            return duration;
        }

        public static Sprite GetIcon(this BattleshipRoom _room) {
            // Sprites come from the fight configuration, and None and unhandled rooms return null,
            // so callers must handle a missing icon.
            Sprite icon = null;
            var conf = GameConfig.Configuration.FightConfiguration;
            switch (_room) {
                case BattleshipRoom.Hull: icon = conf.BattleshipRoomLifeSprite; break;
                case BattleshipRoom.Squadrons: icon = conf.BattleshipRoomSquadronsSprite; break;
                case BattleshipRoom.Weapons: icon = conf.BattleshipRoomWeaponsSprite; break;
                case BattleshipRoom.None: break;
                default: Assert.IsFalse(true, $"Not implemented room for GetIcon: {_room}"); break;
            }

            return icon;
        }
    }
}

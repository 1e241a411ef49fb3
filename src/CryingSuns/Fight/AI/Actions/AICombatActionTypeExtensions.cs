/*
 * Maps AI combat action types to the concrete action classes that implement them, as a single
 * static lookup table.
 */
using System;
using System.Collections.Generic;

namespace CryingSuns.Fight.AI.Actions
{
    public static class AICombatActionTypeExtensions
    {
        /// <summary>
        /// Filled by a collection initializer, which calls Add for each entry, so a repeated key
        /// would throw when the class is first initialised. A type with no entry has no class here,
        /// and reading it through the indexer throws KeyNotFoundException. The field is public and
        /// not readonly, so other code can replace or change the table.
        /// </summary>
        public static Dictionary<AICombatActionType, Type> typeMap = new Dictionary<AICombatActionType, Type>()
        {
            { AICombatActionType.SquadronDeploy,                         typeof(SquadronDeployCombatAction) },
            { AICombatActionType.SquadronAttackSquadron,                 typeof(SquadronAttackSquadronCombatAction) },
            { AICombatActionType.SquadronAttackBattleship,               typeof(SquadronAttackBattleshipCombatAction) },
            { AICombatActionType.SquadronMoveAlongStaticPath,            typeof(SquadronMoveAlongStaticPathCombatAction) },
            { AICombatActionType.SquadronMoveToCorner,                   typeof(SquadronMoveToCorner) },
            { AICombatActionType.SquadronUndeploy,                       typeof(SquadronUndeployCombatAction) },
            { AICombatActionType.SquadronMoveToAvoidBattleshipProjectile,typeof(SquadronMoveToAvoidBattleshipProjectile) },
            { AICombatActionType.SquadronSmartRanged,                    typeof(SquadronSmartRanged) },

            { AICombatActionType.SetDefenseWall,                         typeof(SetDefenseWallCombatAction) },
            { AICombatActionType.SendBackup,                             typeof(SendBackupCombatAction) },

            { AICombatActionType.WeaponDeploy,                           typeof(WeaponDeployCombatAction) },
            { AICombatActionType.WeaponFireAtBattleship,                 typeof(WeaponFireAtBattleshipCombatAction) },
            { AICombatActionType.WeaponFireAtSquadron,                   typeof(WeaponFireAtSquadronCombatAction) },
            { AICombatActionType.WeaponUndeploy,                         typeof(WeaponUndeployCombatAction) },

            { AICombatActionType.NoCombatAction,                         typeof(NoCombatAction) },

            { AICombatActionType.DeploySupportOfficer,                  typeof(DeploySupportOfficerCombatAction) },
            { AICombatActionType.MoveSupportOfficerForCriticRepair,     typeof(MoveSupportOfficerForCriticRepairCombatAction) },
            { AICombatActionType.UnDeploySupportOfficer,                typeof(UnDeploySupportOfficerCombatAction) },
        };
    }
}

/*
 * Declares three independent enums: HCO attributes, attribute modifier names and modifier
 * sub-names.
 */
namespace CryingSuns.Fight
{
    public enum HcoAttribute
    {
        Speed,
        Visibility,
        Decoy,
        MeleeFireReloadTimeAcceleration,
        RangedFireReloadTimeAcceleration,
        RepelStrength,
        RepelTimer,
        Guerilla,
        Invincibility,
        Unmovable,
        DamageOnDeath,
        /// <summary>
        /// Krafted is 11 here and 18 in HcoAttributeModifierName, and DamageOnDeath is 10 here and
        /// 1 there. Same-named members of the two enums have different integers.
        /// </summary>
        Krafted
    }

    public enum HcoAttributeModifierName
    { 
        /// <summary>
        /// None is 0 in both modifier enums, so an unset name or sub-name reads None.
        /// </summary>
        None,
        DamageOnDeath,
        Stun,
        Stasis,
        Invincible,
        Stealth,
        SquadronCritical,
        SquadronCriticalRecovery,
        AsteroidField,
        AbilityBull,
        AbilityDecoy,
        AbilityGuerilla,
        SquadronFleeing,
        OfficerBoostRateOfFire,
        OfficerMintKiller,
        OfficerBoostSpeed,
        AuxSysQuickUndeploy,
        AuxSysStealthEngine,
        Krafted
    }

    public enum HcoAttributeModifierSubName
    { 
        None,
        DefaultBuff,
        DefaultDebuff,
        Freeze,
        Emp
    }
}

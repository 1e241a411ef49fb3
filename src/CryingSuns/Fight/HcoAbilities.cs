/*
 * Declares ability kinds and the names of nineteen abilities as two plain int enums.
 */
using System;

namespace CryingSuns.Fight
{
    public enum HcoAbilityKind
    {
        Passive,
        Action,
        Status
    };

    public enum HcoAbilityName
    {
        Stealth,
        ShieldGenerator,
        Regen,
        Kamikaze,
        Decoy,
        Stasis,
        Nano,
        Guerilla,
        SuperStealth,
        StealthEmp,
        Mago,
        Bull,
        SuperLongRange,
        Replicant,
        BasicTechnology,
        ScrapStealer,
        AutoShield,
        TeleportEmp,
        Recycling,
    }
}

/*
 * Static lookups keyed by HcoAbilityName. They cover the i18n name and description, whether an
 * ability is timed, its configured delay, whether it scales with tier, and its icon. Translation
 * keys are built from the enum member's name, and description placeholders are passed to i18n.t as
 * alternating key/value strings. A name a switch does not handle fails a Unity assertion and then
 * falls back to false, 0 or the bare translated key.
 */
using System;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    public static class HcoAbilityNameExtensions
    {
        /// <summary>
        /// The key is built from the member name, for example Mago gives
        /// "cs.hco.ability.Mago.name", so renaming an enum member changes its key.
        /// </summary>
        public static string GetTranslatedName(this HcoAbilityName _name)
            => i18n.t($"cs.hco.ability.{_name.ToString()}.name");

        /// <summary>
        /// Nine names are timed and ten are not, which covers the nineteen names in
        /// HcoAbilityList's type table. The timed set is exactly the set Delay handles, so keep the
        /// two switches in step.
        /// </summary>
        public static bool IsTimed(this HcoAbilityName _name)
        {
            switch (_name)
            {
                case HcoAbilityName.Stealth:
                case HcoAbilityName.ShieldGenerator:
                case HcoAbilityName.Regen:
                case HcoAbilityName.SuperStealth:
                case HcoAbilityName.Mago:
                case HcoAbilityName.SuperLongRange:
                case HcoAbilityName.Replicant:
                case HcoAbilityName.AutoShield:
                case HcoAbilityName.Recycling:
                    return true;

                case HcoAbilityName.Kamikaze:
                case HcoAbilityName.Decoy:
                case HcoAbilityName.Stasis:
                case HcoAbilityName.Nano:
                case HcoAbilityName.Guerilla:
                case HcoAbilityName.StealthEmp:
                case HcoAbilityName.Bull:
                case HcoAbilityName.BasicTechnology:
                case HcoAbilityName.ScrapStealer:
                case HcoAbilityName.TeleportEmp:
                    return false;

                default:
                    // Assert.IsFalse(true) always fails where Unity assertions are enabled. Where
                    // they are stripped, execution simply returns false.
                    Assert.IsFalse(true, $"Missing isTimed for OR unknow ability: {_name}");
                    return false;
            }
        }

        /// <summary>
        /// Only the nine timed names have a case. For ShieldGenerator and AutoShield the value is
        /// the time between shield distributions rather than a delay setting.
        /// </summary>
        public static float Delay(this HcoAbilityName _name)
        {
            FightConfiguration fightConfig = GameConfig.Configuration.FightConfiguration;

            switch (_name)
            {
                case HcoAbilityName.ShieldGenerator:
                    return fightConfig.HcoAbilities.ShieldGeneratorTimeBetweenDistribution;

                case HcoAbilityName.AutoShield:
                    return fightConfig.HcoAbilities.AutoShieldTimeBetweenDistribution;

                case HcoAbilityName.Stealth:
                    return fightConfig.HcoAbilities.StealthDelay;

                case HcoAbilityName.SuperStealth:
                    return fightConfig.HcoAbilities.SuperStealthDelay;

                case HcoAbilityName.Regen:
                    return fightConfig.HcoAbilities.RegenDelay;

                case HcoAbilityName.Mago:
                    return fightConfig.HcoAbilities.MagoDelay;

                case HcoAbilityName.Replicant:
                    return fightConfig.HcoAbilities.ReplicantDelay;

                case HcoAbilityName.SuperLongRange:
                    return fightConfig.HcoAbilities.SuperLongRangeDelay;

                case HcoAbilityName.Recycling:
                    return fightConfig.HcoAbilities.RecyclingDelay;

                // Every non-timed name lands here and yields 0 after the assertion.
                default:
                    Assert.IsFalse(true, $"Missing delay for OR unknow ability: {_name}");
                    return 0;
            }
        }

        /// <summary>
        /// Five names scale with tier: Kamikaze, Bull, SuperLongRange, ScrapStealer and Recycling.
        /// Every other handled name returns false.
        /// </summary>
        public static bool IsScalingWithTier(this HcoAbilityName _name)
        {
            switch (_name)
            {
                case HcoAbilityName.Stealth:
                case HcoAbilityName.ShieldGenerator:
                case HcoAbilityName.Regen:
                case HcoAbilityName.Decoy:
                case HcoAbilityName.Stasis:
                case HcoAbilityName.Nano:
                case HcoAbilityName.Guerilla:
                case HcoAbilityName.SuperStealth:
                case HcoAbilityName.StealthEmp:
                case HcoAbilityName.Mago:
                case HcoAbilityName.Replicant:
                case HcoAbilityName.AutoShield:
                case HcoAbilityName.TeleportEmp:
                    return false;

                case HcoAbilityName.Kamikaze:
                case HcoAbilityName.Bull:
                case HcoAbilityName.SuperLongRange:
                case HcoAbilityName.ScrapStealer:
                case HcoAbilityName.Recycling:
                    return true;

                default:
                    Assert.IsFalse(true, $"ScaleWithTier called with unimplemented value: {_name}");
                    return false;
            }
        }

        /// <summary>
        /// Only the Kamikaze, SuperLongRange, Bull and ScrapStealer cases read _def, using its Tier
        /// and for Bull also its Type. Every other case ignores it.
        /// </summary>
        public static string GetTranslatedDescription(this HcoAbilityName _name, SquadronDefinition _def)
        {
            string translation = "";
            var i18nPath = $"cs.hco.ability.{_name.ToString()}.description";
            FightConfiguration fightConfig = GameConfig.Configuration.FightConfiguration;

            switch (_name)
            {
                case HcoAbilityName.ShieldGenerator:
                    translation = i18n.t(i18nPath
                        , "DELAY", fightConfig.HcoAbilities.ShieldGeneratorTimeBetweenDistribution.ToString()
                        , "MAX", HcoAbilityShieldGenerator.MAX_SHIELD.ToString());
                    break;

                case HcoAbilityName.AutoShield:
                    translation = i18n.t(i18nPath
                        , "DELAY", fightConfig.HcoAbilities.AutoShieldTimeBetweenDistribution.ToString()
                        , "MAX", HcoAbilityAutoShield.MAX_SHIELD.ToString());
                    break;

                case HcoAbilityName.Stealth:
                    translation = i18n.t(i18nPath
                        , "FACTOR", (fightConfig.HcoAbilities.StealthDamageFactor).ToString()
                        , "DELAY", fightConfig.HcoAbilities.StealthDelay.ToString());
                    break;

                case HcoAbilityName.SuperStealth:
                    translation = i18n.t(i18nPath
                        , "FACTOR", (fightConfig.HcoAbilities.StealthDamageFactor).ToString()
                        , "DELAY", fightConfig.HcoAbilities.SuperStealthDelay.ToString());
                    break;
                
                case HcoAbilityName.StealthEmp:
                    translation = i18n.t(i18nPath
                        , "DURATION", fightConfig.HcoAbilities.StealthEmpDuration.ToString());
                    break;

                case HcoAbilityName.TeleportEmp:
                    translation = i18n.t(i18nPath
                        , "DURATION", fightConfig.HcoAbilities.TeleportEmpDuration.ToString());
                    break;

                case HcoAbilityName.Kamikaze:
                    translation = i18n.t(i18nPath
                        , "AMOUNT", HcoAbilityKamikaze.Damages(_def.Tier).ToString());
                    break;

                case HcoAbilityName.SuperLongRange:
                    // The per-tier array is indexed with Tier - 1, so tier 1 reads element 0, and
                    // a tier of 0 or past the array's length throws.
                    var maxDamages = fightConfig.HcoAbilities.SuperLongRangedamagePerTier[_def.Tier - 1];
                    translation = i18n.t(i18nPath
                        , "DAMAGES", maxDamages.ToString()
                        , "DELAY", fightConfig.HcoAbilities.SuperLongRangeDelay.ToString());
                    break;

                case HcoAbilityName.Regen:
                    translation = i18n.t(i18nPath
                        , "AMOUNT", fightConfig.HcoAbilities.RegenAmount.ToString()
                        , "DELAY", fightConfig.HcoAbilities.RegenDelay.ToString());
                    break;

                case HcoAbilityName.Bull:
                    translation = i18n.t(i18nPath
                        , "INITIAL_PERCENT", fightConfig.HcoAbilities.BullInitSpeedFactor.EToAdditionalPercentStr()
                        , "MAXIMUM_PERCENT", fightConfig.HcoAbilities.BullMaxSpeedFactor.EToAdditionalPercentStr()
                        , "MAXIMUM_DAMAGES", HcoAbilityBull.GetBullDamages(_def.Tier, _def.Type).ERoundStr());
                    break;

                case HcoAbilityName.Stasis:
                    translation = i18n.t(i18nPath
                        , "DURATION", fightConfig.HcoAbilities.StasisEffectDuration.ToString()
                        , "PERCENT_MOVE", ((1 - fightConfig.HcoAbilities.StasisSpeedFactor) * -100).ToString()
                        , "PERCENT_FIRE", ((1 - fightConfig.HcoAbilities.StatisFireRateFactor) * -100).ToString());
                    break;

                case HcoAbilityName.Replicant:
                    SquadronDefinition replicatedSquadron = GameConfig.Definitions.Squadrons[fightConfig.HcoAbilities.ReplicantSquadronId];
                    var replicatedName = "";

                    // A null definition leaves NAME empty, and the assertion after it reports the
                    // bad id.
                    if (replicatedSquadron != null)
                        replicatedName = replicatedSquadron.I18nName;

                    Assert.IsNotNull(replicatedSquadron, $"the replicated squadron def should never be null for id: {fightConfig.HcoAbilities.ReplicantSquadronId}");

                    translation = i18n.t(i18nPath
                        , "DELAY", fightConfig.HcoAbilities.ReplicantDelay.ToString()
                        , "NAME", replicatedName);
                    break;

                case HcoAbilityName.ScrapStealer:
                    translation = i18n.t(i18nPath
                        , "AMOUNT", HcoAbilityScrapStealer.GetMaxScrapForTier(_def.Tier).ToString());
                    break;

                case HcoAbilityName.Mago:
                    translation = i18n.t(i18nPath
                        , "DELAY", fightConfig.HcoAbilities.MagoDelay.ToString());
                    break;

                case HcoAbilityName.Recycling:
                    // Both officer arrays are read at index 0, so the text shows first-tier values
                    // whatever _def.Tier is. The squadron name comes from the drone type key.
                    OfficerConfiguration officerConfig = GameConfig.Configuration.OfficerConfiguration;
                    translation = i18n.t(i18nPath
                        , "COUNT_PER_MARK", officerConfig.RecylerCountPerTier[0].ToString()
                        , "LIFE_PER_MARK", officerConfig.RecylerLifePerTier[0].ToString()
                        , "SQUADRON_NAME", i18n.t("cs.squadron.type.drone.name"));
                    break;

                // These descriptions take no placeholders.
                case HcoAbilityName.Decoy:
                case HcoAbilityName.Nano:
                case HcoAbilityName.Guerilla:
                case HcoAbilityName.BasicTechnology:
                    translation = i18n.t(i18nPath); break;
 
                default:
                    Assert.IsFalse(true, $"GetTranslatedDescription called with unimplemented value: {_name}");
                    translation = i18n.t(i18nPath); break;
            }

            return translation;
        }

        /// <summary>
        /// The icon is read from ProdConfiguration, while every other value here comes from
        /// GameConfig.Configuration.
        /// </summary>
        public static Sprite GetIcon(this HcoAbilityName _name)
            => GameConfig.ProdConfiguration.FightConfiguration.HcoAbilities.GetSpriteForAbility(_name);
    }
}

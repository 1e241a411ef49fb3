/*
 * Helpers on the AuxiliarySystemType enum that reach each type's configured definition and build
 * its localisation keys and texts. Definition looks the type up in the auxiliary systems database
 * by its enum name, and Icon reads through it. The name and description texts use keys of the form
 * cs.definition.auxiliarySystems.<type>.name or .description, and the description fills per-type
 * placeholders from the auxiliary systems configuration.
 */
using UnityEngine;

using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns
{
	namespace PlayerStatus
	{
		/// <summary>
		/// Some extensions for the AuxiliarySystemType enum. 
		/// </summary>
		public static class AuxiliarySystemTypeExtension
		{
			public static AuxiliarySystemDefinition Definition(this AuxiliarySystemType _type)
			{
				// The enum name is the definition id, so renaming an enum member breaks this
				// lookup unless the database id changes too.
				return GameConfig.GetDefinition<AuxiliarySystemDefinition>(DatabaseType.AuxiliarySystems, _type.ToString());
			}

			/// <summary>
			/// Returns the icon of this auxiliary system.
			/// </summary>
			public static Sprite Icon(this AuxiliarySystemType _type)
			{
				return _type.Definition().Icon;
			}

			/// <summary>
			/// Returns the translated name.
			/// </summary>
			public static string GetTranslatedName(this AuxiliarySystemType _type)
			{
				return i18n.t(GetNamedKey(_type));
			}

			/// <summary>
			/// Returns the translated description.
			/// </summary>
			public static string GetTranslatedDescription(this AuxiliarySystemType _type, AuxiliarySystem _auxSys = null)
			{
				string translatedText = "";
				string key = "cs.definition.auxiliarySystems." + _type.ToString() + ".description";

				AuxiliarySystemConfiguration config = GameConfig.Configuration.AuxiliarySystemsConfig;

				switch (_type)
				{
					case AuxiliarySystemType.BattleshipWeaponImmunity:
						translatedText = i18n.t(key);
						break;
					case AuxiliarySystemType.QuarksCoolingSystem:
						// The reload speed factor is first converted to a cooldown percentage, so
						// the text shows the cooldown change rather than the raw factor.
						string percent = Configuration.ConvertSpeedFactorToCooldownPercent(config.QuarksCoolingSystemReloadSpeedFactor).EToAdditionalPercentStr();
						translatedText = i18n.t(key, "PERCENT", percent);
						break;
					case AuxiliarySystemType.StealthEngine:
						translatedText = i18n.t(key, "PERCENT", config.StealthEngineSpeedFactor.EToAdditionalPercentStr());
						break;
					case AuxiliarySystemType.PirateTransponder:
						translatedText = i18n.t(key, "PERCENT", config.PirateTransponderDiscountPercent.EToAdditionalPercentStr());
						break;
					case AuxiliarySystemType.ScrapRecovery:
						translatedText = i18n.t(key, "PERCENT", config.ScrapRecoveryScrapFactor.EToAdditionalPercentStr());
						break;
					case AuxiliarySystemType.RepairDrones:
						// Example: a repair time of 20 with a factor of 0.5 fills
						// IMPROVED_SQUADRONS_REGEN_TIME with 10 and NORMAL_SQUADRONS_REGEN_TIME
						// with 20.
						translatedText = i18n.t
							(key,
								"PERCENT", config.RepairSquadronTimeFactor.EToAdditionalPercentStr(),
								"IMPROVED_SQUADRONS_REGEN_TIME", (GameConfig.Configuration.FightConfiguration.DockedSquadronRepairTime * config.RepairSquadronTimeFactor).ToString(),
								"NORMAL_SQUADRONS_REGEN_TIME", (GameConfig.Configuration.FightConfiguration.DockedSquadronRepairTime).ToString());
						break;
					case AuxiliarySystemType.QuickUndeployer:
						// The threshold is a fraction of max life, scaled by 100 for display: 0.3
						// becomes 30.
						translatedText = i18n.t(key,
							"LIFE_THRESHOLD", (config.QuickUndeployLifeThreshold * 100f).ERoundStr(0),
							"SPEED_PERCENT", config.QuickUndeploySpeedFactor.EToAdditionalPercentStr());
						break;
					case AuxiliarySystemType.CineticCharger:
						// Scaled by 100 the same way: a fraction of 0.02 per damage point is
						// passed on as 2.
						translatedText = i18n.t(key, "PERCENT", (config.CineticChargerPercentLoadPerDamage * 100f).ERoundStr(1));
						break;
					case AuxiliarySystemType.Boomer:

						translatedText = i18n.t(key, "DAMAGE", config.FarewellGiftDamage.ERoundStr(0));
						break;
					case AuxiliarySystemType.TacticalLogs:
						// Without an instance the count is 0, so the total PRICE is 0 while
						// PRICE_PER_VICTORY still shows the rate.
						float count = 0;
						if (_auxSys != null)
						{
							count = _auxSys.ParamInt1;
						}
						translatedText = i18n.t(key, "PRICE_PER_VICTORY", config.TacticalLogPricePerTotalVictory.ERoundStr(0), "PRICE", (count * config.TacticalLogPricePerTotalVictory).ERoundStr(0), "COUNT", count.ERoundStr(0));
						break;
					default:
						translatedText = i18n.t(key);
						break;
				}
				return translatedText;
			}

			/// <summary>
			/// True only for BattleshipWeaponImmunity, StealthEngine and PreIgniter; every other
			/// type, listed or not, returns false.
			/// </summary>
			public static bool CanStack(this AuxiliarySystemType _type)
			{
				switch (_type)
				{
					case AuxiliarySystemType.BattleshipWeaponImmunity:
						return true;
					case AuxiliarySystemType.PirateTransponder:
						return false;
					case AuxiliarySystemType.QuarksCoolingSystem:
						return false;
					case AuxiliarySystemType.StealthEngine:
						return true;
					case AuxiliarySystemType.ScrapperDeployer:
						return false;
					case AuxiliarySystemType.ScrapRecovery:
						return false;
					case AuxiliarySystemType.PreIgniter:
						return true;
					case AuxiliarySystemType.RiskyWinner:
						return false;
					case AuxiliarySystemType.Boomer:
						return false;
					default:
						return false;
				}
			}

			/// <summary>
			/// Also used by GetTranslatedName; the description key in GetTranslatedDescription is
			/// built separately with the same prefix.
			/// </summary>
			public static string GetNamedKey(this AuxiliarySystemType _type)
			{
				return $"cs.definition.auxiliarySystems.{_type.ToString()}.name";
			}
		}
	}
}

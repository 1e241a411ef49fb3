/*
 * Maps an officer ability to its gameplay and presentation data: the battleship room it boosts,
 * its localized name and description, and its icons. Each method switches over the ability type
 * and reads values from the officer section of GameConfig.Configuration, so the text and icons
 * follow whatever configuration is loaded. Each switch ends in a default branch that fails a Unity
 * assertion and still returns a fallback. An enum value with no case here is therefore reported
 * where assertions are enabled.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
	public static class OfficerAbilityExtension
	{
		public static bool IsBoostingRoom( this OfficerAbilityType _type, BattleshipRoom _room )
		{
			// Abilities are grouped by the room they boost; speedUpCriticalRepair counts for every
			// room, while laserFocus, goldenBoy and none count for no room.
			switch ( _type )
			{
				case OfficerAbilityType.repairHull:
				case OfficerAbilityType.proximityDefense:
				case OfficerAbilityType.battleshipShielder:
				case OfficerAbilityType.squadronHealer:
					return _room == BattleshipRoom.Hull;
				case OfficerAbilityType.weaponCritical:
				case OfficerAbilityType.speedUpWeaponCharge:
				case OfficerAbilityType.weaponLongLaster:
					return _room == BattleshipRoom.Weapons;
				case OfficerAbilityType.advancedDeployment:
				case OfficerAbilityType.boostSquadronFire:
				case OfficerAbilityType.boostSquadronSpeed:
				case OfficerAbilityType.squadronRecycler:
				case OfficerAbilityType.mintKiller:
					return _room == BattleshipRoom.Squadrons;
				case OfficerAbilityType.speedUpCriticalRepair:
					return true;
				case OfficerAbilityType.laserFocus:
				case OfficerAbilityType.goldenBoy:
				case OfficerAbilityType.none:
					return false;
				default:
					// Unity's Assert calls can be compiled out, so the return below still gives a
					// value in builds without assertions.
					Assert.IsTrue( false, "Boost Check for officer ability " + _type + " not implemented" );
					return false;
			}
		}

		public static string GetDescription( this OfficerAbilityType _type )
		{
			var officerConfig = GameConfig.Configuration.OfficerConfiguration;
			// The key is "cs.officer.ability." plus the sanitized enum name plus ".description";
			// each case passes placeholder name and value pairs to t() to fill the translated
			// text.
			var key = "cs.officer.ability." + i18n.SanitizeKeyPart( _type.ToString() ) + ".description";
			float value;
			string valueStr;

			switch ( _type )
			{
				case OfficerAbilityType.speedUpCriticalRepair:
					// The repair time factor is inverted into a percentage: a factor of 2 gives 1
					// / 2 * 100 = 50, and a factor of 4 gives 25. The float is printed with
					// ToString, so no rounding is applied.
					value = (1.0f / officerConfig.SpecialistOfficerCriticalRepairTimeFactor * 100.0f);
					return key.t( "PERCENT", value.ToString() );
				case OfficerAbilityType.weaponCritical:
					value = officerConfig.SpecialistOfficerWeaponHeatFactor;
					return key.t( "FACTOR", value.ToString() );
				case OfficerAbilityType.speedUpWeaponCharge:
					// Configuration first converts the support firing speed factor to a cooldown
					// percent, and that percent is then formatted as an additional percent.
					valueStr = FloatExtensions.EToAdditionalPercentStr( Configuration.ConvertSpeedFactorToCooldownPercent( officerConfig.SupportWeaponFiringSpeedFactor ) );
					return key.t( "PERCENT", valueStr );
				case OfficerAbilityType.boostSquadronFire:
					valueStr = officerConfig.SupportSquadronFiringSpeedFactor.EToAdditionalPercentStr();
					return key.t( "FIRE", valueStr );
				case OfficerAbilityType.boostSquadronSpeed:
					valueStr = officerConfig.SupportSquadronSpeedFactor.EToAdditionalPercentStr();
					return key.t( "SPEED", valueStr );
				case OfficerAbilityType.repairHull:
					return key.t( "LIFE", officerConfig.SupportHullLifePerSeconds.ToString() );
				case OfficerAbilityType.goldenBoy:
					return key.t( "FACTOR", officerConfig.SpecialistOfficerGoldenBoyPriceFactor.ToString() );
				case OfficerAbilityType.laserFocus:
					return key.t( "LIFE", officerConfig.FocusLifeToSubstract.ToString() );
				case OfficerAbilityType.proximityDefense:
					return key.t( "DPS", officerConfig.ProximityDefenseDPS.ToString() );
				case OfficerAbilityType.weaponLongLaster:
					valueStr = officerConfig.SpecialistOfficerEffectLastingFactor.EToAdditionalPercentStr();
					return key.t( "PERCENT", valueStr );
				case OfficerAbilityType.battleshipShielder:
					// Rounded to zero decimals here, while the healer value below keeps one
					// decimal.
					valueStr = officerConfig.SpecialistOfficerBattleshipShielderDelay.ERoundStr( 0 );
					return key.t( "COOLDOWN", valueStr );
				case OfficerAbilityType.squadronHealer:
					return key.t( "HEAL_PER_SECOND", officerConfig.SquadronHealPerSeconds.ERoundStr( 1 ) );
				case OfficerAbilityType.mintKiller:
					return key.t( "PERCENT", officerConfig.MintKillerFirerateBonus.EToAdditionalPercentStr() );
				case OfficerAbilityType.squadronRecycler:
					// Only the first tier of the per-tier arrays is shown, so both arrays need at
					// least one element or the indexing throws. The squadron name is translated on
					// its own before it is inserted.
					return key.t( "DELAY", officerConfig.RecylerDelay.ToString(), "COUNT_PER_MARK", officerConfig.RecylerCountPerTier[ 0 ].ToString(), "LIFE_PER_MARK", officerConfig.RecylerLifePerTier[ 0 ].ToString(), "SQUADRON_NAME", "cs.squadron.type.drone.name".t() );
				case OfficerAbilityType.advancedDeployment:
				case OfficerAbilityType.none:
					// These abilities have no value to insert, so the translation is used as is.
					return key.t();
				default:
					Assert.IsTrue( false, "Description for officer ability " + _type + " not implemented" );
					return key.t();
			}
		}

		public static string GetName( this OfficerAbilityType _type )
		{
			var officerConfig = GameConfig.Configuration.OfficerConfiguration;
			// Uses the same key prefix as the description but a ".name" suffix and no
			// placeholders.
			var key = "cs.officer.ability." + i18n.SanitizeKeyPart( _type.ToString() ) + ".name";
			return key.t();
		}

		public static Sprite GetIcon( this OfficerAbilityType _type )
		{
			var officerConfig = GameConfig.Configuration.OfficerConfiguration;

			switch ( _type )
			{
				case OfficerAbilityType.speedUpCriticalRepair:
					return officerConfig.SpeedUpCriticalRepairIcon;
				case OfficerAbilityType.weaponCritical:
					return officerConfig.WeaponCriticalIcon;
				case OfficerAbilityType.advancedDeployment:
					return officerConfig.AdvancedDeploymentIcon;
				case OfficerAbilityType.boostSquadronFire:
					return officerConfig.BoostSquadronFireIcon;
				case OfficerAbilityType.boostSquadronSpeed:
					return officerConfig.BoostSquadronSpeedIcon;
				case OfficerAbilityType.speedUpWeaponCharge:
					return officerConfig.BoostWeaponChargeIcon;
				case OfficerAbilityType.goldenBoy:
					return officerConfig.GoldenBoyIcon;
				case OfficerAbilityType.repairHull:
					return officerConfig.RepairHullIcon;
				case OfficerAbilityType.laserFocus:
					return officerConfig.FocusIcon;
				case OfficerAbilityType.proximityDefense:
					return officerConfig.ProximityDefenseIcon;
				case OfficerAbilityType.weaponLongLaster:
					return officerConfig.EffectLastingIcon;
				case OfficerAbilityType.battleshipShielder:
					return officerConfig.ShielderIcon;
				case OfficerAbilityType.squadronHealer:
					return officerConfig.SquadronHealerIcon;
				case OfficerAbilityType.mintKiller:
					return officerConfig.MintKillerIcon;
				case OfficerAbilityType.squadronRecycler:
					return officerConfig.RecylerIcon;
				// none and the default branch both fall back to NoAbilityIcon.
				case OfficerAbilityType.none:
					return officerConfig.NoAbilityIcon;
				default:
					Assert.IsTrue( false, "Icon for officer ability " + _type + " not implemented" );
					return officerConfig.NoAbilityIcon;
			}
		}

		public static Sprite GetCriticalRepairIcon( this OfficerAbilityType _type )
		{
			var officerConfig = GameConfig.Configuration.OfficerConfiguration;

			// Only speedUpCriticalRepair has its own critical repair icon; every other ability,
			// including none, gets the shared CriticalRepairIcon.
			if ( _type == OfficerAbilityType.speedUpCriticalRepair )
				return officerConfig.SpeedUpCriticalRepairIcon;

			return officerConfig.CriticalRepairIcon;
		}
	}
} //end namespace CryingSuns

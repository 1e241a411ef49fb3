/*
 * Applies a weapon-room officer's passive boost: one weapon attribute multiplier chosen by the
 * officer's ability, stored on the battleship under a fixed key with the officer as its source.
 * OnOfficerReady adds it and OnOfficerNotReady removes it, and IsBoostingWeapons keeps both calls
 * from stacking or failing.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
    public class OfficerActionOnWeaponRoom : OfficerAction
    {
        /// <summary>
        /// One shared key for all weapon boosts. The removal is keyed on it and on the officer, so
        /// it takes off whichever multiplier was added.
        /// </summary>
        public const string WEAPON_BOOST_KEY = "officer-weapon-boost";
        public override BattleshipRoom BattleshipRoom { get => PlayerStatus.BattleshipRoom.Weapons; }

        public OfficerActionOnWeaponRoom(DeployableOfficer _officer) : base(_officer) { }


        public override void OnOfficerReady()
        {
            // Abilities not in the switch add nothing, so IsBoostingWeapons stays false for them.
            if(!IsBoostingWeapons())
            {
                var config = GameConfig.Configuration.OfficerConfiguration;
                switch (officer.OfficerAbilityType)
                {
                    case OfficerAbilityType.weaponCritical:
                        officer.BattleshipState.AddWeaponsModifier(WEAPON_BOOST_KEY, officer, WeaponAttributes.HeatFactor, Tools.AttributeModifierType.Multiply, config.SpecialistOfficerWeaponHeatFactor);
                        break;
                    case OfficerAbilityType.speedUpWeaponCharge:
                        officer.BattleshipState.AddWeaponsModifier(WEAPON_BOOST_KEY, officer, WeaponAttributes.ReloadSpeedFactor, Tools.AttributeModifierType.Multiply, config.SupportWeaponFiringSpeedFactor);
                        break;
                    case OfficerAbilityType.weaponLongLaster:
                        officer.BattleshipState.AddWeaponsModifier(WEAPON_BOOST_KEY, officer, WeaponAttributes.EffectLastingFactor, Tools.AttributeModifierType.Multiply, config.SpecialistOfficerEffectLastingFactor);
                        break;
                }
            }
        }

        public override void OnOfficerNotReady()
        {
            // Only modifiers from this officer under this key are removed.
            if (IsBoostingWeapons())
                officer.BattleshipState.RemoveWeaponsModifiersFrom(WEAPON_BOOST_KEY, officer);
        }

        public bool IsBoostingWeapons()
        {
            return officer.BattleshipState.HasWeaponsModifiersFrom(WEAPON_BOOST_KEY, officer);
        }
    }
}

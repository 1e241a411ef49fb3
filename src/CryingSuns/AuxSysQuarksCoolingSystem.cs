/*
 * Multiplies the reload speed factor of the battleship's weapons by a configured value while the
 * system is active. Activate and Deactivate route to BoostWeapons and StopWeaponBoost, each
 * guarded by IsBoostingWeapons, so repeated Activate calls add the modifier only once.
 */
using UnityEngine;
using UnityEngine.Events;

using CryingSuns.Fight;

namespace CryingSuns
{
	namespace PlayerStatus
	{
		/// <summary>
		/// Boosts the weapons
		/// </summary>
		public class AuxSysQuarksCoolingSystem : AuxiliarySystem
		{
			/// <summary>
			/// Modifier key; together with this instance as source it identifies the boost for
			/// lookup and removal.
			/// </summary>
			public const string WEAPON_BOOST_KEY = "AuxSysQuarksCoolingSystem";

			public AuxSysQuarksCoolingSystem(BattleshipState _state) : base(AuxiliarySystemType.QuarksCoolingSystem, _state)
			{
			}

			public override void Activate()
			{
				BoostWeapons();
			}

			public override void Deactivate()
			{
				StopWeaponBoost();
			}

			public void BoostWeapons()
			{
				if (!IsBoostingWeapons())
				{
					AuxiliarySystemConfiguration config = GameConfig.Configuration.AuxiliarySystemsConfig;
					battleshipState.AddWeaponsModifier(WEAPON_BOOST_KEY, this, WeaponAttributes.ReloadSpeedFactor, Tools.AttributeModifierType.Multiply, config.QuarksCoolingSystemReloadSpeedFactor);
				}
			}

			public void StopWeaponBoost()
			{
				if (IsBoostingWeapons())
				{
					battleshipState.RemoveWeaponsModifiersFrom(WEAPON_BOOST_KEY, WeaponAttributes.ReloadSpeedFactor, this);
				}
			}

			public bool IsBoostingWeapons()
			{
				return battleshipState.HasWeaponsModifiersFrom(WEAPON_BOOST_KEY, this, WeaponAttributes.ReloadSpeedFactor);
			}
		}
	}
}

/*
 * Turns damage taken by the battleship into reload progress for one deployed weapon.
 * OnDamageReceivedCb, hooked in InitForFight, scales the damage by a configured fraction and
 * advances the weapon chosen by GetWeaponToLoad.
 */
using UnityEngine;

using CryingSuns.Fight;


namespace CryingSuns
{
	namespace PlayerStatus
	{
		public class AuxSysCineticCharger : AuxiliarySystem
		{
			public AuxSysCineticCharger(BattleshipState _state) : base(AuxiliarySystemType.CineticCharger, _state)
			{
			}

			public override void InitForFight(BattleshipStateForFight _battleshipStateForFight)
			{
				_battleshipStateForFight.OnDamageReceived += OnDamageReceivedCb;
			}

			public override void CleanAfterFight(BattleshipStateForFight _battleshipStateForFight)
			{
				if (Battlefield.HasInstance)
				{
					_battleshipStateForFight.OnDamageReceived -= OnDamageReceivedCb;
				}
			}

			public void OnDamageReceivedCb(BattleshipStateForFight _battleshipStateForFight, float _damages)
			{
				// Example: 10 damage with a fraction of 0.02 gives a load of 0.2, and a weapon
				// with FullReadynessDuration 30 is then advanced by 6.
				float load = _damages * GameConfig.Configuration.AuxiliarySystemsConfig.CineticChargerPercentLoadPerDamage;
				Weapon weaponToLoad = GetWeaponToLoad();
				if (weaponToLoad != null)
				{
					weaponToLoad.Update(load * weaponToLoad.FullReadynessDuration);
					weaponToLoad.TickTimerIncrement();
				}
			}

			/// <summary>
			/// Walks docks in order, counting only deployed docks that hold something, and
			/// GetTypeIndex picks which of them: 0 means the first such dock, 1 the second. Returns
			/// null when there are fewer such docks.
			/// </summary>
			public Weapon GetWeaponToLoad()
			{
				Weapon selectedWeapon = null;
				int i = 0;
				int dockIndex = GetTypeIndex();
				while (selectedWeapon == null && i < battleshipState.weaponDocks.Count)
				{
					if (battleshipState.weaponDocks[i].State == DockState.deployed)
					{
						AbstractDeployable dockContent = battleshipState.weaponDocks[i].CurrentDeployable;
						if (dockContent != null)
						{
							if (dockIndex == 0)
							{
								selectedWeapon = (dockContent as DeployableWeapon).Weapon;
								break;
							}
							else
							{
								dockIndex--;
							}
						}
					}
					i++;
				}
				return selectedWeapon;
			}
		}
	}
}

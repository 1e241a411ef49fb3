/*
 * Grants the battleship's life immunity to battleship weapons while active, and removes that
 * immunity when deactivated.
 */
namespace CryingSuns
{
	namespace PlayerStatus
	{
		public class AuxSysBSWeaponImmunity : AuxiliarySystem
		{
			public AuxSysBSWeaponImmunity(BattleshipState _state) : base(AuxiliarySystemType.BattleshipWeaponImmunity, _state)
			{
			}

			public override void Activate()
			{
				battleshipState.BattleshipLife.AddImmunityToBattleshipWeapon();
			}

			public override void Deactivate()
			{
				battleshipState.BattleshipLife.RemoveImmunityToBattleshipWeapons();
			}
		}
	}
}

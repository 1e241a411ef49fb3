/*
 * At fight start, sets ready every weapon dock that the fight state says to pre-ignite and that
 * holds a deployable; empty docks are skipped even when selected.
 */
using CryingSuns.Fight;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns
{
	namespace PlayerStatus
	{
		/// <summary>
		/// PreIgniter aux system, ignites the weapon docks depending on config
		/// </summary>
		public class AuxSysPreIgniter : AuxiliarySystem
		{
			public AuxSysPreIgniter(BattleshipState _state) : base(AuxiliarySystemType.PreIgniter, _state)
			{
			}

			public override void InitForFight(BattleshipStateForFight _battleshipStateForFight)
			{
				foreach (Dock dock in _battleshipStateForFight.WeaponDocks)
				{
					if (_battleshipStateForFight.ShouldPreIgniteDock(dock) && dock.CurrentDeployable != null)
					{
						_battleshipStateForFight.SetDockReady(dock);
					}
				}
			}
		}
	}
}

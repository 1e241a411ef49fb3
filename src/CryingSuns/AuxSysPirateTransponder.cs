/*
 * Marks the owning team as allied with neutrals for the length of a fight, through static flags on
 * TeamExtensions chosen by whether the owner is the player team.
 */
using CryingSuns.Tools;
using CryingSuns.Fight;

namespace CryingSuns
{
	namespace PlayerStatus
	{
		public class AuxSysPirateTransponder : AuxiliarySystem
		{
			public AuxSysPirateTransponder(BattleshipState _state) : base(AuxiliarySystemType.PirateTransponder, _state)
			{
			}

			public override void InitForFight(BattleshipStateForFight _battleshipStateForFight)
			{
				if (battleshipState.Team == Team.player)
				{
					TeamExtensions.playerIsAllyOfNeutral = true;
				}
				else
				{
					TeamExtensions.enemyIsAllyOfNeutral = true;
				}
			}

			public override void CleanAfterFight(BattleshipStateForFight _battleshipStateForFight)
			{
				// Resets the flag to false outright, not to any value it held before the fight.
				if (battleshipState.Team == Team.player)
				{
					TeamExtensions.playerIsAllyOfNeutral = false;
				}
				else
				{
					TeamExtensions.enemyIsAllyOfNeutral = false;
				}
			}
		}
	}
}

/*
 * Counts perfect player victories in ParamInt1 and prices the logs from that count. Example: 3
 * victories at 12 per victory give a resale price of 36.
 */
using UnityEngine;

namespace CryingSuns
{
	namespace PlayerStatus
	{
		public class AuxSysTacticalLogs : AuxiliarySystem
		{
			public AuxSysTacticalLogs(BattleshipState _state) : base(AuxiliarySystemType.TacticalLogs, _state)
			{
			}

			public override void InitForFight(Fight.BattleshipStateForFight _battleshipStateForFight)
			{
				Fight.Battlefield.Instance.OnPlayerVictory += OnPlayerVictoryCb;
			}

			public void OnPlayerVictoryCb(bool _perfectVictory)
			{
				// Ordinary victories leave the count unchanged.
				if (_perfectVictory)
				{
					ParamInt1++;
				}
			}

			public int GetResalePrice()
			{
				return Mathf.RoundToInt(GameConfig.Configuration.AuxiliarySystemsConfig.TacticalLogPricePerTotalVictory * ParamInt1);
			}
		}
	}
}

/*
 * While active, multiplies the battleship's dock lock time factor and wrecked life factor by
 * configured values. It then refreshes existing squadron docks and docked squadrons so they pick
 * up the change. Deactivate removes the modifiers and refreshes again to restore the unmodified
 * values.
 */
using UnityEngine;

namespace CryingSuns
{
	namespace PlayerStatus
	{
		public class AuxSysScrapperDeployer : AuxiliarySystem
		{
			public const string SCRAPPER_DEPLOYER_KEY = "ScrapperDeployer";

			/// <summary>
			/// Both factors are read from configuration on every access.
			/// </summary>
			public float DockLockFactor { get => GameConfig.Configuration.AuxiliarySystemsConfig.ScrapperDeployerLockTimeFactor; }
			public float WreckedLifeFactor { get => GameConfig.Configuration.AuxiliarySystemsConfig.ScrapperDeployerWreckLifeFactor; }

			public AuxSysScrapperDeployer(BattleshipState _state) : base(AuxiliarySystemType.ScrapperDeployer, _state)
			{
			}

			public override void Activate()
			{
				// This guard keeps a second Activate from applying the two multipliers twice.
				if (!battleshipState.HasAttributeModifierFrom(SCRAPPER_DEPLOYER_KEY, this))
				{ 
					battleshipState.AddAttributeModifier(SCRAPPER_DEPLOYER_KEY, this, BattleshipAttributeType.dockLockTimeFactor, Tools.AttributeModifierType.Multiply, DockLockFactor);
					battleshipState.AddAttributeModifier(SCRAPPER_DEPLOYER_KEY, this, BattleshipAttributeType.wreckedLifeFactor, Tools.AttributeModifierType.Multiply, WreckedLifeFactor);
					battleshipState.RefreshSquadronDocksLockTime();
					battleshipState.RefreshDockedSquadronsWreckedLife();
				}
			}

			public override void Deactivate()
			{
				battleshipState.RemoveAttributeModifierFrom(SCRAPPER_DEPLOYER_KEY, this);

				//Refresh the docks lock time from the battleship to set it back to configured value
				battleshipState.RefreshSquadronDocksLockTime();
				battleshipState.RefreshDockedSquadronsWreckedLife();
			}
		}
	}
}

/*
 * Gives own-team squadrons that carry Stealth or SuperStealth a speed multiplier while that
 * ability is active. CheckCloakOnDeploy, hooked to object creation during a fight, activates the
 * abilities and subscribes CheckSpeedFactorActivation to activation changes, so the speed factor
 * follows the ability on and off. A per-squadron removal handler re-evaluates once more and
 * unhooks both subscriptions.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;

using CryingSuns.Fight;

namespace CryingSuns
{
	namespace PlayerStatus
	{
		/// <summary>
		/// Boosts the speed of squadrons using a Cloak to detect enemies.
		/// </summary>
		public class AuxSysStealthEngine : AuxiliarySystem
		{
			/// <summary>
			/// Multiplier of speed for stealth engine
			/// </summary>
			public static float STEALTH_ENGINE_SPEED_FACTOR_MODIFIER { get => GameConfig.Configuration.AuxiliarySystemsConfig.StealthEngineSpeedFactor; }

			public AuxSysStealthEngine(BattleshipState _state) : base(AuxiliarySystemType.StealthEngine, _state)
			{
			}

			public override void InitForFight(BattleshipStateForFight _battleshipStateForFight)
			{
				Battlefield.Instance.OnHcoCreated += CheckCloakOnDeploy;
			}

			public override void CleanAfterFight(BattleshipStateForFight _battleshipStateForFight)
			{
				if (Battlefield.HasInstance)
				{
					Battlefield.Instance.OnHcoCreated -= CheckCloakOnDeploy;
				}
			}

			public void CheckCloakOnDeploy(HexCellObject _newHco)
			{
				//Check if squadron from the player has the ability and is deployed.
				if (_newHco is HcoSquadron)
				{
					HcoSquadron squad = _newHco as HcoSquadron;
					if ((squad.Abilities.Contains(HcoAbilityName.Stealth) || squad.Abilities.Contains(HcoAbilityName.SuperStealth)) && squad.Team == battleshipState.Team)
					{
						squad.Abilities.OnAbilityActivationChanged += CheckSpeedFactorActivation;
						// Both abilities are activated even though the squadron may carry only one
						// of them.
						squad.Abilities.Activate(HcoAbilityName.Stealth);
						squad.Abilities.Activate(HcoAbilityName.SuperStealth);

						// Initialised to null first so the lambda can unsubscribe itself.
						UnityAction<IRemovableUpdatable> removeStealthEngineEffect = null;
						removeStealthEngineEffect = (IRemovableUpdatable _squadron) =>
						{
							// Prefers Stealth and falls back to SuperStealth, matching whichever
							// one the squadron carries.
							HcoAbility stealth = squad.Abilities.GetAbility(HcoAbilityName.Stealth);
							if (stealth == null)
							{
								stealth = squad.Abilities.GetAbility(HcoAbilityName.SuperStealth);
							}

							CheckSpeedFactorActivation(stealth);
							_squadron.OnRemove -= removeStealthEngineEffect;
							squad.Abilities.OnAbilityActivationChanged -= CheckSpeedFactorActivation;
						};

						squad.OnRemove += removeStealthEngineEffect;
					}
				}
			}

			public void CheckSpeedFactorActivation(HcoAbility _ability)
			{
				Assert.IsNotNull(_ability, "AbilityShould not be null " + _ability);
				// Other abilities reported by the shared activation event are ignored, and the
				// explicit null check still applies when assertions are compiled out.
				if (_ability != null && (_ability.AbilityName == HcoAbilityName.Stealth || _ability.AbilityName == HcoAbilityName.SuperStealth) && Battlefield.Instance != null)
				{
					float speedFactor = STEALTH_ENGINE_SPEED_FACTOR_MODIFIER;

					HcoSquadron abilityOwner = _ability.AbilityOwner as HcoSquadron;
					Assert.IsNotNull(abilityOwner, "Unable abilityOwner from ability " + _ability);

					// This local shadows the inherited battleshipState field; it is the fight
					// battleship of the ability owner's team and is passed as the modifier's
					// source.
					BattleshipStateForFight battleshipState = Battlefield.Instance.GetBattleship(abilityOwner.Team);
					Assert.IsNotNull(battleshipState, "Unable to retrieve battleship from abilityOwner " + abilityOwner);

					// Adding when active and removing when inactive keeps the multiplier in step
					// with each activation change.
					if (_ability.IsActive)
					{
						abilityOwner.AddSpeedFactor(HcoAttributeModifierName.AuxSysStealthEngine, battleshipState, speedFactor);
					}
					else
					{
						abilityOwner.RemoveSpeedFactor(HcoAttributeModifierName.AuxSysStealthEngine);
					}
				}
			}
		}
	}
}

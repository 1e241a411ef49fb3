/*
 * Gives each squadron of the system's own team extra damage on death for as long as it stays on
 * the battlefield. InitForFight hooks object creation on the battlefield, and AddBoomBoomOnDeploy
 * adds the modifier to each matching squadron. A per-squadron removal handler takes the modifier
 * off again, and CleanAfterFight unhooks creation.
 */
using CryingSuns.Fight;
using UnityEngine.Events;

namespace CryingSuns
{
    namespace PlayerStatus
    {
        public class AuxSysBoomer : AuxiliarySystem
        {
            public AuxSysBoomer(BattleshipState _state) : base(AuxiliarySystemType.Boomer, _state) { }
			public override void InitForFight(BattleshipStateForFight _battleshipStateForFight)
			{
                Battlefield.Instance.OnHcoCreated +=  AddBoomBoomOnDeploy;
			}

            public override void CleanAfterFight(BattleshipStateForFight _battleshipStateForFight)
			{
				if (Battlefield.HasInstance)
				{
                    Battlefield.Instance.OnHcoCreated -= AddBoomBoomOnDeploy;
				}
			}

            public void AddBoomBoomOnDeploy(HexCellObject _newHco)
			{
				if (_newHco is HcoSquadron)
				{
					HcoSquadron squad = _newHco as HcoSquadron;
					if (squad.Team == battleshipState.Team)
					{
                        // Declared as null before assignment so the lambda can refer to itself and
                        // unsubscribe after running once.
                        UnityAction<IRemovableUpdatable> removeBoomerEffect = null;

						// Additive modifier keyed by name and source, so the removal below targets
						// only this system's entry.
						squad.AddModifier( HcoAttributeModifierName.DamageOnDeath.ToString(), this, HcoAttribute.DamageOnDeath, Tools.AttributeModifierType.Add, GameConfig.Configuration.AuxiliarySystemsConfig.FarewellGiftDamage);
						removeBoomerEffect = (IRemovableUpdatable _squadron) =>
						{
							squad.RemoveModifierFrom(HcoAttributeModifierName.DamageOnDeath.ToString(), this);
							_squadron.OnRemove -= removeBoomerEffect;
						};

						squad.OnRemove += removeBoomerEffect;
					}
				}
            }
        }
    }
}

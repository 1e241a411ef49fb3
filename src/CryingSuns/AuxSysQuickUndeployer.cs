/*
 * Speeds up own-team hex cell objects that are undeploying while badly damaged. Each new object of
 * the team gets four event hooks (life, destination, state, removal), and all of them funnel into
 * RefreshModifiers. That method adds a speed multiplier and drops flee modifiers while
 * IsApplicableTo holds, and reverses both once it stops holding. The removal hook unhooks all four
 * before a last refresh.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;

using CryingSuns.Tools;
using CryingSuns.Fight;

namespace CryingSuns
{
	namespace PlayerStatus
	{
		/// <summary>
		/// QuickUndeployer AuxSys: undeploy squadrons faster, automatically under certain condition
		/// </summary>
		public class AuxSysQuickUndeployer : AuxiliarySystem
		{
			public AuxSysQuickUndeployer(BattleshipState _state) : base(AuxiliarySystemType.QuickUndeployer, _state)
			{
			}

			public override void InitForFight(BattleshipStateForFight _battleshipStateForFight)
			{
				Battlefield.Instance.OnHcoCreated += SetQuickUndeploy;
			}

			public override void CleanAfterFight(BattleshipStateForFight _battleshipStateForFight)
			{
				if (Battlefield.HasInstance)
				{
					Battlefield.Instance.OnHcoCreated -= SetQuickUndeploy;
				}
			}

			/// <summary>
			/// Sets the modifier to quick undeploy.
			/// </summary>
			private void SetQuickUndeploy(HexCellObject _newHco)
			{
				// Objects of other teams are never hooked, so their modifiers are never touched
				// here.
				if (_newHco.Team == battleshipState.Team)
				{
					_newHco.OnLifeChanged += OnLifeChangedCb;
					_newHco.OnDestinationChanged += OnDestinationChangedCb;
					_newHco.OnRemove += OnRemoveCb;
					_newHco.OnStateChanged += OnStateChangedCb;
				}
			}

			private void OnStateChangedCb(ModelState<HcoState> _hco, HcoState _before, HcoState _after)
			{
				RefreshModifiers(_hco as HexCellObject);
			}

			private void OnRemoveCb(IRemovableUpdatable _hco)
			{
				HexCellObject hc = _hco as HexCellObject;
				hc.OnLifeChanged -= OnLifeChangedCb;
				hc.OnDestinationChanged -= OnDestinationChangedCb;
				hc.OnRemove -= OnRemoveCb;
				hc.OnStateChanged -= OnStateChangedCb;
				// Runs after unhooking; if the object is then in the beingRemoved state, the life
				// check fails and the speed modifier is stripped.
				RefreshModifiers(hc);
			}
			
			private void OnLifeChangedCb(HexCellObject _hco, float _deltaLife)
			{
				RefreshModifiers(_hco);
			}

			private void OnDestinationChangedCb(HexCellObject _newHco)
			{
				RefreshModifiers(_newHco);
			}

			private void RefreshModifiers(HexCellObject _hco)
			{
				// These AuxSys speedModifier should be removed if the conditions doesn't matters
				if (IsApplicableTo(_hco))
				{
					float speedUndeployFactor = GameConfig.Configuration.AuxiliarySystemsConfig.QuickUndeploySpeedFactor;

					// Checked first because a refresh runs on every hooked event; without it, each
					// life or destination change would add another multiplier.
					if (!_hco.HasModifiersFrom(HcoAttributeModifierName.AuxSysQuickUndeploy.ToString(), this))
					{
						_hco.AddModifier(HcoAttributeModifierName.AuxSysQuickUndeploy.ToString(), this, HcoAttribute.Speed, Tools.AttributeModifierType.Multiply, speedUndeployFactor);
					}

					_hco.RemoveFleeModifiers();
				}
				else
				{
					_hco.RemoveModifierFrom(HcoAttributeModifierName.AuxSysQuickUndeploy.ToString(), this);

					// Flee modifiers come back only while the object is still fleeing, since they
					// were removed while the speed boost applied.
					if (_hco.State == HcoState.fleeing)
					{
						_hco.AddFleeModifiers();
					}
				}
			}

			#region AuxSys conditions / filters
			/// <summary>
			/// Returns true if the damage constraint is respected.
			/// </summary>
			public static bool IsLifeConstraintOk(HexCellObject _hco)
			{
				bool hcoExists = _hco != null;

				float lifeThreshold = GameConfig.Configuration.AuxiliarySystemsConfig.QuickUndeployLifeThreshold;
				// Strictly below the fraction: with a threshold of 0.3 and LifeMax 100, life 29
				// qualifies and life 30 does not.
				bool fulfillLifeThreshold = hcoExists && (_hco.Life < (_hco.LifeMax * lifeThreshold));

				return hcoExists && _hco.State != HcoState.beingRemoved && fulfillLifeThreshold;
			}
			
			/// <summary>
			/// Returns true the auxSys is activated under the conditions. HexCellObject must be being undeployed
			/// </summary>
			public static bool IsApplicableTo(HexCellObject _hco)
			{
				// Short-circuits on a null object or a failed life check, so IsUnDeploying is only
				// called on an existing object.
				return IsLifeConstraintOk(_hco) && _hco.IsUnDeploying();
			}
			#endregion
		}
	}
}

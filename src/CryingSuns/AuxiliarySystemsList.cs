/*
 * Holds a battleship's auxiliary systems and drives their lifecycle. Systems are created by
 * reflection from abilityTypeToAbilityClass, activated as they are added and deactivated before
 * removal. InitForFight gives them the fight battleship, and CleanAfterFight hands it back, so
 * InitForFight must run first. ToSerializableData saves each system's Id and ParamInt1.
 */
using System;
using System.Collections.Generic;

using CryingSuns.Fight;
using CryingSuns.Serialization;

using UnityEngine.Assertions;


namespace CryingSuns
{
	namespace PlayerStatus
	{
		/// <summary>
		/// A list of updatable Auxiliary Systems.
		/// </summary>
		public class AuxiliarySystemsList : UpdatableList
		{
			/// <summary>
			/// A null list adds nothing. Each id is resolved to its definition and the definition's
			/// Type is added, so repeated ids add separate instances.
			/// </summary>
			public void AddAuxiliarySystemsFromDefinitionIds(BattleshipState _bsState, List<string> _initalSystemsToAdd = null)
			{
				if (_initalSystemsToAdd != null)
				{
					foreach (string definitionId in _initalSystemsToAdd)
					{
						AuxiliarySystemDefinition auxSysDefinition = GameConfig.GetDefinition<AuxiliarySystemDefinition>(DatabaseType.AuxiliarySystems, definitionId);

						AddAuxiliarySystem(_bsState, auxSysDefinition.Type);
					}
				}
			}

			/// <summary>
			/// Dictionary linking Auxiliary system's enum type and corresponding class to instantiate.
			/// </summary>
			public readonly Dictionary<AuxiliarySystemType, Type> abilityTypeToAbilityClass = new Dictionary<AuxiliarySystemType, Type>()
			{
				{ AuxiliarySystemType.PirateTransponder, typeof(AuxSysPirateTransponder) },
				{ AuxiliarySystemType.BattleshipWeaponImmunity, typeof(AuxSysBSWeaponImmunity) },
				{ AuxiliarySystemType.QuarksCoolingSystem, typeof(AuxSysQuarksCoolingSystem) },
				{ AuxiliarySystemType.RepairDrones, typeof(AuxSysRepairDrones) },
				{ AuxiliarySystemType.StealthEngine, typeof(AuxSysStealthEngine) },
				{ AuxiliarySystemType.ScrapperDeployer, typeof(AuxSysScrapperDeployer) },
				{ AuxiliarySystemType.ScrapRecovery, typeof(AuxSysScrapRecovery) },
				{ AuxiliarySystemType.PreIgniter, typeof(AuxSysPreIgniter) },
				{ AuxiliarySystemType.RiskyWinner, typeof(AuxSysRiskyWinner) },
				{ AuxiliarySystemType.QuickUndeployer, typeof(AuxSysQuickUndeployer) },
				{ AuxiliarySystemType.Boomer, typeof(AuxSysBoomer) },
				{ AuxiliarySystemType.CineticCharger, typeof(AuxSysCineticCharger) },
				{ AuxiliarySystemType.TacticalLogs, typeof(AuxSysTacticalLogs) },
			};

			/// <summary>
			/// Enumerates the list's auxiliary systems as such.
			/// </summary>
			public new IEnumerator<AuxiliarySystem> GetEnumerator()
			{
				// Hides the base enumerator so foreach over this list yields AuxiliarySystem; an
				// element of another type would come back as null through the as cast.
				for (int i = 0; i < Count; i++)
				{
					yield return this[i] as AuxiliarySystem;
				}
			}

			#region AuxiliarySystem

			/// <summary>
			/// Add auxilliary system in the list from its type.
			/// </summary>
			/// <returns> Returns the new auxSys created</returns>
			/// <param name="_typeToAdd"> The type of the ability to add. </param>
			public AuxiliarySystem AddAuxiliarySystem(BattleshipState _bsState, AuxiliarySystemType _typeToAdd)
			{
				AuxiliarySystem newAbility = null;
				// An unregistered type fails the assertion and returns null without changing the
				// list.
				if (abilityTypeToAbilityClass.ContainsKey(_typeToAdd))
				{
					newAbility = (AuxiliarySystem)Activator.CreateInstance(abilityTypeToAbilityClass[_typeToAdd], _bsState);
					// Added before Activate, so the system is already in the list when its
					// activation runs.
					Add(newAbility);
					newAbility.Activate();
				}
				else
				{
					Assert.IsTrue(false, "Auxiliary system class not registered " + _typeToAdd);
				}

				return newAbility;
			}

			/// <summary>
			/// Remove all the auxilliary systems contained.
			/// </summary>
			public void RemoveAllAuxiliarySystems()
			{
				// Runs backwards so removing the current element never shifts one not yet visited;
				// each system is deactivated before it leaves the list.
				for (int i = Count - 1; i >= 0; i--)
				{
					AuxiliarySystem auxiliarySystem = this[i] as AuxiliarySystem;
					auxiliarySystem.Deactivate();
					Remove(auxiliarySystem);
				}
			}

			/// <summary>
			/// Stop the _typeToRemove.
			/// </summary>
			public void RemoveAuxiliarySystem(AuxiliarySystemType _typeToRemove)
			{
				// Scans from the end and stops after the first match, so with duplicates only the
				// last instance of the type in list order is removed.
				for (int i = Count - 1; i >= 0; i--)
				{
					AuxiliarySystem ability = this[i] as AuxiliarySystem;
					if (ability.Type == _typeToRemove)
					{
						ability.Deactivate();
						Remove(ability);
						return;
					}
				}
			}

			/// <summary>
			/// Returns true if the list contains the typ.
			/// </summary>
			public bool Contains(AuxiliarySystemType _auxiliarySystemType)
			{
				// Contains and Has give the same answer for a type.
				foreach (AuxiliarySystem ability in this)
				{
					if (ability.Type == _auxiliarySystemType)
					{
						return true;
					}
				}

				return false;
			}

			public void ActivateAll(BattleshipState _bsState)
			{
				foreach (AuxiliarySystem ability in this)
				{
					ability.Activate();
				}
			}

			public void DeactivateAll()
			{
				foreach (AuxiliarySystem ability in this)
				{
					ability.Deactivate();
				}
			}
			#endregion //AuxiliarySystem

			#region Fight
			/// <summary>
			/// Set by InitForFight and kept after the fight; CleanAfterFight passes it to each
			/// system's cleanup.
			/// </summary>
			private BattleshipStateForFight battleshipForFight;
			public void InitForFight(BattleshipStateForFight _battleshipStateForFight)
			{
				battleshipForFight = _battleshipStateForFight;
				foreach (AuxiliarySystem ability in this)
				{
					ability.InitForFight(battleshipForFight);
				}
			}
			public void CleanAfterFight()
			{
				// Outside the test configuration, cleaning up without a prior InitForFight trips
				// the assertion; in any configuration, a null link skips cleanup of every system.
				if (!GameConfig.IsUsingTestConfiguration)
				{
					Assert.IsNotNull(battleshipForFight, "The link to the battleship For Fight should exist before removing auxiliary systems");
				}

				if (battleshipForFight != null)
				{
					foreach (AuxiliarySystem ability in this)
					{
						ability.CleanAfterFight(battleshipForFight);
					}
				}
			}
			#endregion //Fight

			#region Serialization

			/// <summary>
			/// Generates data for serialization.
			/// </summary>
			public List<SerializableAuxSysState> ToSerializableData()
			{
				// Pre-sized to Count; only Id and ParamInt1 are written for each system.
				List<SerializableAuxSysState> serializableAuxSystems = new List<SerializableAuxSysState>(Count);
				foreach (AuxiliarySystem auxSys in this)
				{
					SerializableAuxSysState serializableAuxSys = new SerializableAuxSysState
					{
						auxSysKey = auxSys.Id,
						paramInt1 = auxSys.ParamInt1
					};
					serializableAuxSystems.Add(serializableAuxSys);
				}

				return serializableAuxSystems;
			}
			#endregion //Serialization

			#region // query
			public bool Has(AuxiliarySystemType _type)
			{
				foreach (AuxiliarySystem aux in this)
				{
					if (aux.Type == _type)
					{
						return true;
					}
				}

				return false;
			}

			public AuxiliarySystem GetFirstOfType(AuxiliarySystemType _type)
			{
				// Returns the first match in list order, or null when none exists.
				foreach (AuxiliarySystem aux in this)
				{
					if (aux.Type == _type)
					{
						return aux;
					}
				}

				return null;
			}
			#endregion //query
		}
	}
}

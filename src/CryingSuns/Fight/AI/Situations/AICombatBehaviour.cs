/*
 * Designer asset describing one combat behaviour: which situation class to run, which fleet
 * members it applies to, how its priority weighs the AI's traits, and which actions it can answer
 * with. AIController.Rebuild turns each enabled asset into a live situation through
 * InstantiateCombatSituation. That method looks the class up in typeMap and calls its
 * (AIController, AICombatBehaviour) constructor by reflection.
 */
using CryingSuns.Fight.AI.Actions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Fight.AI.Situations
{
	[CreateAssetMenu(fileName = "CombatSituation", menuName = "Crying Suns/AI/Combat Behaviour", order = 0)]
	public class AICombatBehaviour : ScriptableObject, IDefinitionSubItem
	{
		[SerializeField]
		private bool enabled;

		/// <summary>
		/// Rebuild skips disabled behaviours entirely.
		/// </summary>
		public bool Enabled => enabled;

		[Header("Situation Type")]
		[Tooltip("Type de situation de combat")]
		[SerializeField]
		private CombatSituationType situationType;
		public CombatSituationType SituationType => situationType;

		[Header("Battle Objects")]
		[Tooltip("Indique si la situation de code s'applique à ses propres BattleObjects")]
		[SerializeField]
		private bool appliesToSelfObjects;
		/// <summary>
		/// Compared with whether the member's team equals the controller's team; false targets the
		/// opposing side.
		/// </summary>
		public bool AppliesToSelfObjects => appliesToSelfObjects;

		[Tooltip("Type de BattleObject impliqué par la situation de combat")]
		[SerializeField]
		private FleetMemberType fleetMemberType;
		public FleetMemberType FleetMemberType => fleetMemberType;

		[Tooltip("Type d'escadron impliqué par la situation de combat (uniquement valable si fleetMemberType = Squadron)")]
		[SerializeField]
		private SquadronType squadronType;
		/// <summary>
		/// Checked only for squadron members, and ignored when set to unknown or turret.
		/// </summary>
		public SquadronType SquadronType => squadronType;

		[Header("Weights")]
		[Tooltip("Poids de la situation de combat sur offensivité de l'IA")]
		[SerializeField]
		[Range(0, 1)]
		private float offensiveAIWeight;
		/// <summary>
		/// Each weight in [0, 1] multiplies the matching trait of the controller in
		/// AbstractCombatSituation.GetPrority.
		/// </summary>
		public float OffensiveAIWeight => offensiveAIWeight;

		[Tooltip("Poids de la situation de combat sur la défensivité de l'IA")]
		[SerializeField]
		[Range(0, 1)]
		private float defensiveAIWeight;
		public float DefensiveAIWeight => defensiveAIWeight;

		[Tooltip("Poids de la situation de combat sur la prudence de l'IA")]
		[SerializeField]
		[Range(0, 1)]
		private float cautiousAIWeight;
		public float CautiousAIWeight => cautiousAIWeight;

		[Tooltip("Poids de la situation de combat sur l'imprudence de l'IA")]
		[SerializeField]
		[Range(0, 1)]
		private float recklessAIWeight;
		public float RecklessAIWeight => recklessAIWeight;

		[Header("Actions")]
		[Tooltip("Liste des actions possibles en réaction à cette situation")]
		[SerializeField]
		[HideInInspector]
		private AbstractCombatAction[] actions;
		/// <summary>
		/// These are templates: each situation clones them, so live actions belong to one situation
		/// and are not shared through the asset.
		/// </summary>
		public AbstractCombatAction[] Actions => actions;
		
		public AbstractCombatSituation InstantiateCombatSituation(AIController _aiController)
		{
			// A situation type missing from typeMap makes the dictionary lookup throw. A class
			// without a public constructor taking exactly these parameter types makes
			// GetConstructor return null. Both must therefore be kept in step with
			// CombatSituationType.
			return (AbstractCombatSituation)typeMap[situationType].GetConstructor(cstrTypes).Invoke(new object[] { _aiController, this });
		}

		private static Dictionary<CombatSituationType, Type> typeMap = new Dictionary<CombatSituationType, Type>()
		{
			{ CombatSituationType.any, typeof(AnyCombatSituation)},
			{ CombatSituationType.Attacked, typeof(AttackedCombatSituation)},
			{ CombatSituationType.Critical, typeof(CriticalCombatSituation)},
			{ CombatSituationType.Idle, typeof(IdleCombatSituation)},
			{ CombatSituationType.MovingTowardsEnemy, typeof(MovingTowardsEnemyCombatSituation)},
			{ CombatSituationType.NoMoreSquadrons, typeof(NoMoreSquadronsCombatSituation)},
			{ CombatSituationType.NoSquadronsOut, typeof(NoSquadronsOutCombatSituation)},
		};
		private static Type[] cstrTypes = { typeof(AIController), typeof(AICombatBehaviour) };
	}
}

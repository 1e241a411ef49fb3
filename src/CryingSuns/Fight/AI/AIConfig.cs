/*
 * Designer asset holding an enemy AI's personality traits, its decision interval and its list of
 * combat behaviours; AIController reads it to build its situations and schedule its ticks.
 */
using System;
using CryingSuns.Fight.AI.Situations;
using UnityEngine;

namespace CryingSuns.Fight.AI
{
	[CreateAssetMenu(fileName = "AIConfig", menuName = "Crying Suns/AI/AI Config")]
	public class AIConfig : GenericDefinition
	{
		[Header("Behaviour")]

		[SerializeField]
		[Range(-1, 1)]
		private float agressivity;

		/// <summary>
		/// Ranges from -1 to 1; AIController splits positive values into Offensivity and negative
		/// ones into Defensivity.
		/// </summary>
		public float Agressivity => agressivity;

		[SerializeField]
		[Range(-1, 1)]
		private float cautiousness;

		public float Cautiousness => cautiousness;

		[Header("Timers")]
		[SerializeField]
		private float intervalBetweenActions = 1;

		/// <summary>
		/// Scaled by the current run's factor on every read, e.g. an interval of 1 with a factor of
		/// 1.5 gives 1.5 s.
		/// </summary>
		public float IntervalBetweenActions => intervalBetweenActions * GameState.CurrentRunState.AiIntervalAdjustedFactor;

		[Header("Combat Situations")]

		[SerializeField]
		private AICombatBehaviour[] combatBehaviours = new AICombatBehaviour[]{};

		public AICombatBehaviour[] CombatBehaviours => combatBehaviours;
	}
}

/*
 * Holds designer-tuned expedition settings that Unity serializes into a larger definition and
 * exposes through read-only properties. It also offers static helpers that pick a random
 * expedition modifier id from the modifier database by tag expression. An instance method turns a
 * best and worst percentage into a three-level outcome using the two visual thresholds. The static
 * helpers read no instance state, so they work without a configuration object.
 */
using UnityEngine;
using CryingSuns.Expedition;
using CryingSuns.Tools;

namespace CryingSuns
{
	/// <summary>
	/// Serializable so it can be embedded as a sub-item of a larger definition and edited in the
	/// Unity inspector. Every setting is a private serialized field paired with a getter, so
	/// runtime code can read these values but not change them.
	/// </summary>
	[System.Serializable]
	public class ExpeditionConfiguration : IDefinitionSubItem
	{
        #region Constants

		public const string BASIC_TREASURE_REWARD_FILTER_KEY = "expedition-treasure";
        public const string CRYOPOD_ARTEFACT_KEY = "artefact-officer";

        #endregion

		[SerializeField]  private int defaultExpeditionTeamSize = 10;
		public int DefaultExpeditionTeamSize { get { return defaultExpeditionTeamSize; } }

		[SerializeField] private int minExpeditionTeamSize = 3;
		public int MinExpeditionTeamSize { get { return minExpeditionTeamSize; } }

		[SerializeField] private float defaultExpieditionRetreatLossPercent = 1.0f;
		public float DefaultExpieditionRetreatLossPercent { get{ return defaultExpieditionRetreatLossPercent; } }

		[SerializeField] private int defaultSafeStopCount;
		public int DefaultSafeStopCount{ get{ return defaultSafeStopCount; } }

		/// <summary>
		/// Range(0, 1) limits the inspector slider, so chance and percent settings marked this way
		/// are fractions, for example 0.2 rather than 20.
		/// </summary>
		[SerializeField, Range(0, 1)] private float mainSkillDangerPercent = 0.2f;
		public float MainSkillDangerPercent { get { return mainSkillDangerPercent; } }

		[SerializeField, Range(0, 1)] private float mainSkillTreasurePercent = 0.2f;
		public float MainSkillTreasurePercent { get { return mainSkillTreasurePercent; } }

		[SerializeField] private int artifactStepCount = 2;
		public int ArtifactStepCount { get { return artifactStepCount; } }

		[SerializeField] private int artifactSkillByStep = 2;
		public int ArtifactSkillByStep { get { return artifactSkillByStep; } }

		[SerializeField] private int maxFuelByExpedition = 4;
		public int MaxFuelByExpedition { get { return maxFuelByExpedition; } }

		

		[SerializeField] private int baseTreasureSituationCount = 5;
        public int BaseTreasureSituationCount { get { return baseTreasureSituationCount; } }

		[SerializeField] private int skillsByTreasure = 3;
        public int SkillsByTreasure { get { return skillsByTreasure; } }

		[SerializeField] private int baseDangerSituationCount = 5;
        public int BaseDangerSituationCount { get { return baseDangerSituationCount; } }

		[SerializeField, Range(0,1)] private float firstPredicamentChances = 0.5f;
		public float FirstPredicamentChances { get { return firstPredicamentChances; } } 

		[SerializeField, Range(0,1)] private float firstPredicamentArtefactChances = 0.9f;
		public float FirstPredicamentArtefactChances { get { return firstPredicamentArtefactChances; } } 

		[SerializeField, Range(0,1)] private float secondPredicamentChance = 0.1f;
		public float SecondPredicamentChance { get { return secondPredicamentChance; } }

		[SerializeField, Range(0,1)] private float secondPredicamentArtefactChances = 0.9f;
		public float SecondPredicamentArtefactChances { get { return secondPredicamentArtefactChances; } }

		[SerializeField, Range(0,1)] private float otherModifierChance = 0.2f;
		public float OtherModifierChance { get { return otherModifierChance; } }

		[SerializeField] private int maxModifierCount = 5;
		public int MaxModifierCount { get { return maxModifierCount; } }


		[SerializeField] private int minInjuriesByRiskyStep = 2;
		public int MinInjuriesByRiskyStep { get { return minInjuriesByRiskyStep; }}

		[SerializeField] private int maxInjuriesByRiskyStep = 8;
		public int MaxInjuriesByRiskyStep { get { return maxInjuriesByRiskyStep; }}

		[SerializeField] private float averageInjuriesByRiskyStep = 6;
		public float AverageInjuriesByRiskyStep { get { return averageInjuriesByRiskyStep; }}

		[SerializeField] private float injuriesHealthyCommandoWeight = 2f;
        public float InjuriesHealthyCommandoWeight { get { return injuriesHealthyCommandoWeight; } }

		[SerializeField] private float injuriesOnHeroWeight = 0.8f;
		public float InjuriesOnHeroWeight { get { return injuriesOnHeroWeight; } }

		[SerializeField, Range(0, 1)] private float heroDiesLastPercentBySkill = 0.15f;
		public float HeroDiesLastPercentBySkill { get { return heroDiesLastPercentBySkill; } }

		[SerializeField, Range(0, 1)] private float heroMaxDamagesBySituation = 3;
		public float HeroMaxDamagesBySituation { get { return heroMaxDamagesBySituation; } }


		/// <summary>
		/// Plain value container of six floats summarising average scrap cost and the per-commando
		/// earning and spending ranges.
		/// </summary>
		public struct Statistics
		{
			public float averageScrapCost;
			public float averageEarningPerCommando;
			public float minEarningPerCommando;
			public float maxEarningPerCommando;
			public float minCommandoSpending;
			public float maxCommandoSpending;
		}

		/// <summary>
		/// These two thresholds drive GetExpeditionStatOutcome below. A worst value above the
		/// positive minimum counts as great, and the negative maximum separates the medium band
		/// from the bad one.
		/// </summary>
		[Header("Visuals")]
		[SerializeField, Range(0, 1)] private float percentMinForPositive = 0.573f;
		public float PercentMinForPositive { get { return percentMinForPositive; } }

		[SerializeField, Range(0, 1)] private float percentMaxForNegative = 0.3f;
		public float PercentMaxForNegative { get { return percentMaxForNegative; } }

		/// <summary>
		/// The three wrappers differ only in the tag expression they pass: modifiers tagged
		/// artefact, modifiers tagged predicament, or modifiers carrying neither tag.
		/// </summary>
		public static string GetExpeditionArtefactModifierId(SeededRandomizer _randomizer)
		{
			return GetExpeditionModifierId(_randomizer, "artefact");
		}

        public static string GetExpeditionPredicamentModifierId(SeededRandomizer _randomizer)
        {
            return GetExpeditionModifierId(_randomizer, "predicament");
        }
		
        public static string GetExpeditionOtherModifierId(SeededRandomizer _randomizer)
        {
			return GetExpeditionModifierId(_randomizer, "!predicament && !artefact");
        }
		
        /// <summary>
        /// Picks one ExpeditionModifierDefinition from the ExpeditionModifiers database matching
        /// the filter, passing the caller's randomizer so the pick follows its seed, and returns
        /// its Id. Callers get null when no definition comes back and must handle that case.
        /// </summary>
        public static string GetExpeditionModifierId(SeededRandomizer _randomizer, TagFilter _filter)
        {
			ExpeditionModifierDefinition _modifier = GameConfig.GetDefinitionFromFilter<ExpeditionModifierDefinition>(DatabaseType.ExpeditionModifiers, _filter, _randomizer);
			if (_modifier != null)
			{
				return _modifier.Id;
			}
			
			return null;
        }

        #region Outcomes

		/// <summary>
		/// Example with the default thresholds 0.573 and 0.3: a worst value of 0.6 gives Great, and
		/// 0.4 gives Medium. A worst value of 0.2 with a best of 0.7 gives Medium through the
		/// second clause, while 0.2 with a best of 0.5 gives Bad. A worst value of exactly 0.3
		/// matches neither comparison in the second test, so it ends as Bad whatever the best value
		/// is.
		/// </summary>
		public ExpeditionStatOutcome GetExpeditionStatOutcome(float _bestValue, float _worstValue)
        {
			bool _isWorstPositive = _worstValue > this.PercentMinForPositive;
			bool _isBestNegative = _worstValue > this.PercentMaxForNegative || (_worstValue < this.PercentMaxForNegative  && _bestValue > this.PercentMinForPositive);
			
			// The Great test runs first because any worst value above 0.573 would also pass the
			// worst-above-0.3 clause of the Medium test.
			if (_isWorstPositive) return ExpeditionStatOutcome.Great;
			
			if (_isBestNegative) return ExpeditionStatOutcome.Medium;
			
			return ExpeditionStatOutcome.Bad;
        }

		#endregion
	}
}

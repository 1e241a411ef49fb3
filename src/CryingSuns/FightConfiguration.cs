/*
 * Holds the fight tuning values that Unity serializes into a larger definition. These cover
 * critical recovery times, fire spread, hull-destruction repel, enemy surrender rules, squadron
 * abilities, environment chances and fight visuals. Two properties are not stored here but are
 * read live from the current run's difficulty configuration on each access. RollHasEnvironment
 * looks up the chance for the current sector and rolls it on a seeded randomizer. GetAmountHealed
 * and GetTimeBeforeHealed share one docked-repair rate, optionally stretched by the auxiliary
 * systems factor, so per-frame healing and the remaining time agree.
 */
using System.Collections.Generic;
using CryingSuns.Tools;
using Galaxy;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

namespace CryingSuns
{
	/// <summary>
	/// Serializable so it can be embedded in a larger definition and edited in the inspector; its
	/// fields are private and exposed through getters only.
	/// </summary>
	[System.Serializable]
	public class FightConfiguration : IDefinitionSubItem
	{
		#region Criticals

		[Header("Criticals")]
		[SerializeField] private float hullCriticalRecoveryDuration = 5f;
		public float HullCriticalRecoveryDuration { get { return hullCriticalRecoveryDuration; } }

		[SerializeField] private float squadronCriticalRecoveryDuration = 5f;
		public float SquadronCriticalRecoveryDuration { get { return squadronCriticalRecoveryDuration; } }

		[SerializeField] private float weaponCriticalRecoveryDuration = 5f;
		public float WeaponCriticalRecoveryDuration { get { return weaponCriticalRecoveryDuration; } }

		[SerializeField] private float fireBeingRepairedPropagationFactor = 0.5f;
		public float FireBeingRepairedPropagationFactor { get { return fireBeingRepairedPropagationFactor; } }

		[SerializeField] private float firePropagationDelay = 10f;
		public float FirePropagationDelay { get { return firePropagationDelay; } }

		#endregion

		#region General configs

		[Header("General configs")]

        [SerializeField] private float additionalRewardFactorBySector = 0.2f;
        public float AdditionalRewardFactorBySector { get { return additionalRewardFactorBySector; } }

		[SerializeField] private float actionBufferTime = 0.2f;
		public float ActionBufferTime { get { return actionBufferTime; } }

		[SerializeField]
		private int hullDestructionRepelStrength = 4;
		public int HullDestructionRepelStrength { get { return hullDestructionRepelStrength; } }

		/// <summary>
		/// This value is not serialized. The getter goes through GameState.CurrentRunState on every
		/// read, so it follows the run's difficulty and needs a current run state to exist when
		/// read.
		/// </summary>
		public float AdditionalEnemySquadronLockDuration { get { return GameState.CurrentRunState.CurrentDifficultyConfiguration.AdditionalEnemySquadronLockDuration; } }

		[SerializeField]
		private int hullDestructionRepelReach = 3;
		public int HullDestructionRepelReach { get { return hullDestructionRepelReach; } }

		[SerializeField]
		private int hullDestructionRepelDurationPlayer = 7;
		public int HullDestructionRepelDurationPlayer { get { return hullDestructionRepelDurationPlayer; } }

		[SerializeField]
		private int hullDestructionRepelDurationEnemy = 4;
		public int HullDestructionRepelDurationEnemy { get { return hullDestructionRepelDurationEnemy; } }

		public float VisitedSectorPOIForDifficultyIncrease { get { return GameState.CurrentRunState.CurrentDifficultyConfiguration.VisitedSectorPOIForDifficultyIncrease; } }

		[SerializeField]
		private int strongAgainstDamageFactor = 2;
		public int StrongAgainstDamageFactor { get { return strongAgainstDamageFactor; } }

		[SerializeField] private bool setRoomOnBattleshipPart = true;
		public bool SetRoomOnBattleshipPart { get { return setRoomOnBattleshipPart; } }

		[SerializeField] private int maxTeleportDistance;

		public int MaxTeleportDistance { get { return maxTeleportDistance; } }

		[SerializeField] private float maxRoomHeat = 30f;
		public float MaxRoomHeat { get { return maxRoomHeat; } }

		[SerializeField] private float roomCoolingBySec = 1.5f;
		public float RoomCoolingBySec { get { return roomCoolingBySec; } }

		[SerializeField] private AnimationCurve battleshipDieAnimCurve;
		public AnimationCurve BattleshipDieAnimCurve { get { return battleshipDieAnimCurve; } }

		[SerializeField] private float dockedSquadronRepairTime = 80f;
		public float DockedSquadronRepairTime { get { return dockedSquadronRepairTime; } }

		/// <summary>
		/// The Range attributes bound the surrender settings in the inspector: squadron counts from
		/// 0 to 24, hull bars from 0 to 5, minimum elapsed time from 10 to 120, and probability as
		/// a 0 to 1 fraction.
		/// </summary>
		[Header("Enemy Surrender configs")]
		[SerializeField, Range(0,24)] private int surrenderMaxPlayerDamagedSquadron = 1;
		public int SurrenderMaxPlayerDamagedSquadron { get { return surrenderMaxPlayerDamagedSquadron; } }

		[SerializeField, Range(0,24)] private int surrenderMinEnemyRemainingSquadron = 0;
		public int SurrenderMinEnemyRemainingSquadron { get { return surrenderMinEnemyRemainingSquadron; } }

		[SerializeField, Range(0,5)] private int surrenderMaxPlayerLostHullBar = 1;
		public int SurrenderMaxPlayerLostHullBar { get { return surrenderMaxPlayerLostHullBar; } }

		[SerializeField, Range(0,5)] private int surrenderMinEnemyLostHullBar = 1;
		public int SurrenderMinEnemyLostHullBar { get { return surrenderMinEnemyLostHullBar; } }

		[SerializeField, Range(10f, 120f)] private float surrenderMinTimeElapsed = 30;
		public float SurrenderMinTimeElapsed { get { return surrenderMinTimeElapsed; } }
		
		[SerializeField, Range(0f,1f)] private float surrenderProbability = 0.5f;
		public float SurrenderProbability { get { return surrenderProbability; } }

		#endregion

		#region Squadron Abilities

		[Header("Squadron Abilities")]
		[SerializeField, FormerlySerializedAs("hcoSettings")] private HcoAbilitySettings hcoAbilities;
		public HcoAbilitySettings HcoAbilities { get { return hcoAbilities; } }

		#endregion

		#region Environment

		[Header("Environment")]
		[SerializeField] private List<float> environmentChanceBySector;
		public List<float> EnvironmentChanceBySector { get { return environmentChanceBySector; } }

		[SerializeField] private float meteorShowerDamages = 25f;
		public float MeteorShowerDamages { get { return meteorShowerDamages; } }

		#endregion

		#region Visuals

		[Header("Fight Specific Visuals")]
		[SerializeField] private Sprite battleshipRoomLifeSprite;
		public Sprite BattleshipRoomLifeSprite { get { return battleshipRoomLifeSprite; } }
		
		[SerializeField] private Sprite battleshipRoomSquadronsSprite;
		public Sprite BattleshipRoomSquadronsSprite { get { return battleshipRoomSquadronsSprite; } }
		
		[SerializeField] private Sprite battleshipRoomWeaponsSprite;
		public Sprite BattleshipRoomWeaponsSprite { get { return battleshipRoomWeaponsSprite; } }

		/// <summary>
		/// GenericDatabaseId(DatabaseType.Prefabs) marks these strings as ids looked up in the
		/// prefab database, not direct asset references.
		/// </summary>
		[SerializeField, GenericDatabaseId(DatabaseType.Prefabs)] private string freezeFXPrefabId;
		public string FreezeFXPrefabId { get { return freezeFXPrefabId; } }

		[SerializeField, GenericDatabaseId(DatabaseType.Prefabs)] private string stunFXPrefabId;
		public string StunFXPrefabId { get { return stunFXPrefabId; } }

		[SerializeField, GenericDatabaseId(DatabaseType.Prefabs)] private string invincibleFXPrefabId;
		public string InvincibleFXPrefabId { get { return invincibleFXPrefabId; } }

		[SerializeField, GenericDatabaseId(DatabaseType.Prefabs)] private string teslaDotFXPrefabId;
		public string TeslaDotFXPrefabId { get { return teslaDotFXPrefabId; } }


		[SerializeField]
		private Texture2D pathDefaulTexture;
		public Texture2D PathDefaulTexture => pathDefaulTexture;

		[SerializeField]
		private Texture2D pathControlledTexture;
		public Texture2D PathControlledTexture => pathControlledTexture;

		#endregion

		[SerializeField]
		private BossSuperPowerConfiguration bossSuperPowerConfiguration;
		public BossSuperPowerConfiguration BossSuperPowerConfiguration => bossSuperPowerConfiguration;

		

		/// <summary>
		/// Returns whether the current sector gets an environment, rolled with the given randomizer
		/// against that sector's entry in environmentChanceBySector.
		/// </summary>
		public bool RollHasEnvironment(SeededRandomizer _randomizer)
		{
			float _percent = 0f;

			// SectorNumber is one-based, so sector 3 reads index 2. Sector 0, a negative sector,
			// or a sector past the end of the list falls to the else branch.
			if (GameState.CurrentRunState.SectorNumber > 0 && GameState.CurrentRunState.SectorNumber <= environmentChanceBySector.Count)
			{
				_percent = environmentChanceBySector[GameState.CurrentRunState.SectorNumber - 1];
			}
			else
			{
				// The assertion flags a list too short for the sector, but execution then
				// continues with _percent still at 0, so the roll uses a zero chance.
				Assert.IsTrue(false, "environmentChance not set for sector " + GameState.CurrentRunState.SectorNumber);
			}

			return _randomizer.TestPercent(_percent);
		}

		/// <summary>
		/// Returns the life to restore for one frame of docking, at a rate that refills a whole bar
		/// from empty in DockedSquadronRepairTime seconds. Example: max 100 and time 80 give 1.25
		/// per second, so a 0.5 s frame yields 0.625. With current life at 99.8, the Min caps the
		/// result at the 0.2 still missing, so life never passes max.
		/// </summary>
		public float GetAmountHealed(float _deltaTime, float _maxLife, float _currentLife, bool _withAuxiliarySystem)
        {
            float _time = DockedSquadronRepairTime;
            if (_withAuxiliarySystem)
            {
                // With auxiliary systems, the full-repair time is multiplied by
                // RepairSquadronTimeFactor, so a factor below 1 speeds up repair.
                // GetTimeBeforeHealed applies the same scaling, which keeps the two methods in
                // step.
                _time *= GameConfig.Configuration.AuxiliarySystemsConfig.RepairSquadronTimeFactor;
            }

            float _repairSpeed = _maxLife / _time;
            float _amountThisFrame = _deltaTime * _repairSpeed;

            return Mathf.Min(_maxLife - _currentLife, _amountThisFrame);
        }

        /// <summary>
        /// Returns the seconds left until full life at the same rate GetAmountHealed uses: the
        /// missing fraction times the repair time. Example: max 100, current 60 and time 80 give 40
        /// × 80 / 100 = 32 seconds. At full life it returns 0.
        /// </summary>
        public float GetTimeBeforeHealed(float _maxLife, float _currentLife, bool _withAuxiliarySystem)
        {
            float _time = DockedSquadronRepairTime;
            if (_withAuxiliarySystem)
            {
                _time *= GameConfig.Configuration.AuxiliarySystemsConfig.RepairSquadronTimeFactor;
            }

            return (_maxLife - _currentLife) * _time / _maxLife;
        }
	}
}

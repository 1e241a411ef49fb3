/*
 * A database of achievement definitions that also stores seven achievement ids in serialized
 * fields, one per achievement that game code names directly, each read back through a matching
 * read-only property. The fields are filled on the asset, and the properties hand back the stored
 * strings without any lookup.
 */
using UnityEngine;

namespace CryingSuns.Achievements
{
    /// <summary>
    /// The achievements, and the ids of those the game unlocks by name.
    /// </summary>
    [CreateAssetMenu(fileName = "AchievementDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Achievement Database")]
    public class AchievementDatabase : GenericDatabase<AchievementDefinition>
    {
        /// <summary>
        /// Each id field is marked as a required reference into the Achievements database.
        /// </summary>
        [SerializeField, GenericDatabaseId(DatabaseType.Achievements, requiredReference: true)] private string hardRunAchievement;
        [SerializeField, GenericDatabaseId(DatabaseType.Achievements, requiredReference: true)] private string firstDeathAchievementId;
        [SerializeField, GenericDatabaseId(DatabaseType.Achievements, requiredReference: true)] private string winExpeditionNoMonsterNoloss;
        [SerializeField, GenericDatabaseId(DatabaseType.Achievements, requiredReference: true)] private string winExpeditionMonsterNoloss;
        [SerializeField, GenericDatabaseId(DatabaseType.Achievements, requiredReference: true)] private string winExpeditionAllCommandoLoss;
        [SerializeField, GenericDatabaseId(DatabaseType.Achievements, requiredReference: true)] private string sandWorm;
        [SerializeField, GenericDatabaseId(DatabaseType.Achievements, requiredReference: true)] private string robot;

        /// <summary>
        /// Callers get id strings, not definitions. AchievementManager.GetDefinition turns an id
        /// into a definition by looking it up in the database.
        /// </summary>
        public string HardRunAchievement => hardRunAchievement;
        public string FirstDeathAchievementId => firstDeathAchievementId;
        public string WinExpeditionNoMonsterNoloss => winExpeditionNoMonsterNoloss;
        public string WinExpeditionMonsterNoloss => winExpeditionMonsterNoloss;
        public string WinExpeditionAllCommandoLoss => winExpeditionAllCommandoLoss;
        public string SandWorm => sandWorm;
        public string Robot => robot;
    }
}

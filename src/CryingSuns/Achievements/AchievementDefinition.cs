/*
 * An achievement asset holding its GOG id and two lists of other achievement definitions. The Has*
 * checks let callers test the lists before walking them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Achievements
{
    /// <summary>
    /// An achievement: its id on the platform (GOG), the achievements it needs first, and those it brings along.
    /// </summary>
    [CreateAssetMenu(fileName = "defaultAchievementDefinition", menuName = "Crying Suns/Definitions/Achievement")]
    public class AchievementDefinition : GenericDefinition
    {
        [SerializeField] private string gogId;
        /// <summary>
        /// Both lists start empty on a new instance, so a fresh definition has no preconditions and
        /// offers nothing until the asset's data fills them.
        /// </summary>
        [SerializeField] private List<AchievementDefinition> achievementsPredconditionToUnlock = new List<AchievementDefinition>();
        [SerializeField] private List<AchievementDefinition> achievementsOfferedIfUnlocked = new List<AchievementDefinition>();

        public string GOGID => gogId;
        public List<AchievementDefinition> AchievementsPredconditionToUnlock => achievementsPredconditionToUnlock;
        public List<AchievementDefinition> AchievementsOfferedIfUnlocked => achievementsOfferedIfUnlocked;

        public bool HasPreconditionsToUnlock()
        {
            // True only when the list exists and holds at least one entry; a null list is treated
            // like an empty one.
            return achievementsPredconditionToUnlock != null && achievementsPredconditionToUnlock.Count > 0;
        }

        public bool HasOfferedAchievements()
        {
            // Same test as HasPreconditionsToUnlock, applied to the offered list.
            return achievementsOfferedIfUnlocked != null && achievementsOfferedIfUnlocked.Count > 0;
        }
    }
}

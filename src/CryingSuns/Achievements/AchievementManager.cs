using System.Collections.Generic;
using CryingSuns.PlatformConnectors;
using Galaxy.Api;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Achievements
{
    /// <summary>
    /// Passes the unlocked achievements on to the platform, through its IAchievementHandler (GOG Galaxy once it is up).
    /// </summary>
    public static class AchievementManager
    {
        /// <summary>
        /// Cached once built. It stays null until the GOG connector exists and is initialized, so
        /// every access before then tries again.
        /// </summary>
        private static IAchievementHandler handler;

        private static IAchievementHandler Handler
        {
            get
            {
                if (handler == null && GOGGalaxyConnector.Instance != null && GOGGalaxyConnector.Instance.Initialized)
                {
                    handler = new GOGAchievementHandler();
                    // A handler made once the user is signed in missed the achievements' retrieval: ask for it again
                    if (GOGGalaxyConnector.Instance.IsSignedIn(true))
                    {
                        GalaxyInstance.Stats().RequestUserStatsAndAchievements();
                    }
                }
                return handler;
            }
        }

        // Made once the root scene stands, so that the handler hears the achievements' retrieval that follows the sign-in
        [RuntimeInitializeOnLoadMethod]
        private static void CreateHandler()
        {
            // The discard keeps only the getter's side effect of building the handler.
            _ = Handler;
        }

        public static void UnlockAchievement(string _achievementId)
        {
            AchievementDefinition definition = GetDefinition(_achievementId);
            // With no handler yet, the unlock is dropped, not queued.
            if (definition != null && Handler != null)
            {
                Handler.UnlockAchievement(definition);
            }
        }

        public static void UnlockAchievementsWhenReady(IList<string> _achievementIds)
        {
            List<AchievementDefinition> definitions = new List<AchievementDefinition>();
            foreach (string achievementId in _achievementIds)
            {
                AchievementDefinition definition = GetDefinition(achievementId);
                if (definition != null)
                {
                    definitions.Add(definition);
                }
            }
            // Unknown ids are skipped. The handler is called only if at least one id is known.
            if (definitions.Count > 0 && Handler != null)
            {
                Handler.UnlockAchievementsWhenReady(definitions);
            }
        }

        private static AchievementDefinition GetDefinition(string _achievementId)
        {
            AchievementDatabase database = GameConfig.ProdDefinitions.Achievements;
            AchievementDefinition definition = database != null && database.IdExists(_achievementId) ? database.GetGenericDefinition(_achievementId) as AchievementDefinition : null;
            // Unity assertions run only in builds with assertions enabled; elsewhere an unknown id
            // just yields null.
            Assert.IsNotNull(definition, "Unknown achievement " + _achievementId);
            return definition;
        }
    }
}

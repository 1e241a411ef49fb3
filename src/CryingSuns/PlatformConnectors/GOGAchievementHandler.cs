/*
 * Sets, clears and stores achievements through the GOG Galaxy stats API. Both listeners are
 * created in the constructor and kept in fields. A successful stats retrieval, which
 * GOGGalaxyConnector requests after authentication, sets achievementsRetrieved. Every operation
 * requires both that flag and an initialized connector. Unlocks asked for too early are retried
 * every half second with a DOTween delayed call until both hold. Lock requests made too early only
 * fail the assertions and are otherwise skipped.
 */
using CryingSuns.Achievements;
using System.Collections.Generic;
using DG.Tweening;
using Galaxy.Api;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.PlatformConnectors
{
    public class GOGAchievementHandler : IAchievementHandler
    {
        /// <summary>
        /// Set only by the retrieval success callback and never reset to false.
        /// </summary>
        private bool                                achievementsRetrieved;
        
        private AchievementsRetrieveListener        retrieveListener;
        private AchievementsStoreListener           storeListener;

        private class AchievementsRetrieveListener : GlobalUserStatsAndAchievementsRetrieveListener
        {
            private GOGAchievementHandler           parentHandler;

            public AchievementsRetrieveListener(GOGAchievementHandler _handler)
            {
                parentHandler = _handler;
            }

            /// <summary>
            /// A failure only logs. The flag stays false, so pending unlocks keep retrying.
            /// </summary>
            public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
            {
                Debug.LogErrorFormat("Achievements not retrieved (Reason: {0})", failureReason);
            }

            public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
            {
                parentHandler.achievementsRetrieved = true;
            }
        }

        private class AchievementsStoreListener : GlobalStatsAndAchievementsStoreListener
        {
            public override void OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason failureReason)
            {
                Debug.LogErrorFormat("Achievements not stored (Reason: {0})", failureReason);
            }

            public override void OnUserStatsAndAchievementsStoreSuccess() { }
        }

        public GOGAchievementHandler()      
        {
            retrieveListener = new AchievementsRetrieveListener(this);
            storeListener = new AchievementsStoreListener();
        }

        public void LockAchievement(AchievementDefinition _definition)
        {
            Assert.IsTrue(GOGGalaxyConnector.Instance.Initialized,              "Should not call GOGAchievementHandler method if GOG not initialized");
            // When these assertions do not halt execution, the guard below turns an early lock
            // request into a silent no-op.
            Assert.IsTrue(achievementsRetrieved,                                "Should not call GOGAchievementHandler method before achievements have been retrieved");
            
            if (GOGGalaxyConnector.Instance.Initialized && achievementsRetrieved)
            {
                try
                {
                    var _stats = GalaxyInstance.Stats();
                    _stats.ClearAchievement(_definition.GOGID);
                    // Pushes the cleared state to Galaxy. Store failures are logged by
                    // storeListener.
                    _stats.StoreStatsAndAchievements();
                }
                catch (GalaxyInstance.Error _error)
                {
                    Debug.LogException(_error);
                }
            }
        }

        public void UnlockAchievement(AchievementDefinition _definition)
        {
            Assert.IsTrue(GOGGalaxyConnector.Instance.Initialized, "Should not call GOGAchievementHandler method if GOG not initialized");
            Assert.IsTrue(achievementsRetrieved, "Should not call GOGAchievementHandler method before achievements have been retrieved");

            if (GOGGalaxyConnector.Instance.Initialized && achievementsRetrieved)
            {
                try
                {
                    var _stats = GalaxyInstance.Stats();
                    _stats.SetAchievement(_definition.GOGID);
                    _stats.StoreStatsAndAchievements();
                }
                catch (GalaxyInstance.Error _error)
                {
                    Debug.LogException(_error);
                }
            }
            else
            {
                // Too early to unlock: the request is routed into the retry loop instead of being
                // dropped.
                UnlockAchievementsWhenReady(new []{_definition});
            }
        }

        public void UnlockAchievementsWhenReady(IList<AchievementDefinition> _definitions)
        {
            // Reschedules itself every 0.5 s with no limit until both conditions hold.
            if (!(GOGGalaxyConnector.Instance.Initialized && achievementsRetrieved))
            {
                // This case is likely to happen: We unlock a specific achievement when GOG AchievementNames are not retrieved
                // We just delay a little bit the attempt to unlock achievements
                DOVirtual.DelayedCall(0.5f, () => { UnlockAchievementsWhenReady(_definitions); });
                return;
            }

            try
            {
                var _stats = GalaxyInstance.Stats();
                foreach (var _definition in _definitions)
                {
                    _stats.SetAchievement(_definition.GOGID);
                }
                // Sends one store call for the whole batch.
                _stats.StoreStatsAndAchievements();
            }
            catch (GalaxyInstance.Error _error)
            {
                Debug.LogException(_error);
            }
        }
    }
}

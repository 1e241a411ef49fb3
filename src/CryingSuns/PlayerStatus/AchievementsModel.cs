/*
 * Holds the IDs of unlocked achievements for one save and spreads each unlock to dependent
 * achievements. Achieve checks the ID against the production definitions, records it, forwards it
 * to AchievementManager, then recursively achieves every achievement whose preconditions are now
 * all met and every achievement the definition offers. Lookups treat IDs missing from the
 * definitions as locked. Chapter badge IDs are built from chapter, battleship ID and difficulty.
 * Save data goes in and out as copied string lists.
 */
using System.Collections.Generic;
using CryingSuns.Achievements;
using CryingSuns.Rendering;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.PlayerStatus {
    public class AchievementsModel {
        private List<string> achievementIds = new List<string>();

        public List<string> AchievementIds {
            get {
                return achievementIds;
            }
        }

        public void Achieve(string _achievementId) {
            // An unknown ID only fails an assertion and records nothing. A known ID has no early
            // return even if already recorded, so repeat calls still reach AchievementManager and
            // rerun the cascade.
            if (GameConfig.ProdDefinitions.Achievements.IdExists(_achievementId)) {
                AchievementDefinition def = GameConfig.ProdDefinitions.Achievements.GetGenericDefinition(_achievementId) as AchievementDefinition;
                achievementIds.EAddUnique(_achievementId);

                AchievementManager.UnlockAchievement(_achievementId);

                // if this achievement was the precondition for others, try to unlock the other ones
                // it is possible to have multiple preconditions for one other achievement
                var achievWithPrecondition = GetAchievementsWithPrecondition(def);
                if (achievWithPrecondition.Count > 0) {
                    CheckAndValidateAchievementsWithPreconditions(achievWithPrecondition);
                }

                if (def.HasOfferedAchievements()) {
                    foreach (var offeredAchievement in def.AchievementsOfferedIfUnlocked) {
                        Achieve(offeredAchievement.Id);
                    }
                }
            } else {
                Assert.IsTrue(false, "Trying to unlock an unknown achievement " + _achievementId);
            }
        }

        /// <summary>
        /// Scans every definition and collects those whose precondition list contains the given
        /// definition.
        /// </summary>
        private List<AchievementDefinition> GetAchievementsWithPrecondition(AchievementDefinition _precondition) {
            var preconditionatedAchievementsList = new List<AchievementDefinition>();
            var enumer = GameConfig.ProdDefinitions.Achievements.ReadOnlyEntries;
            foreach (var item in enumer)
            {
                if (item.HasPreconditionsToUnlock() && item.AchievementsPredconditionToUnlock.Contains(_precondition))
                {
                    preconditionatedAchievementsList.Add(item);
                }
            }

            return preconditionatedAchievementsList;
        }

        /// <summary>
        /// An achievement unlocks only when every precondition is unlocked. Suppose C requires A
        /// and B: achieving A while B is locked stops at A, and achieving B later then achieves C.
        /// </summary>
        private void CheckAndValidateAchievementsWithPreconditions(List<AchievementDefinition> _preconditionatedAchievements) {
            foreach (var achievement in _preconditionatedAchievements) {
                if (achievement.AchievementsPredconditionToUnlock != null && achievement.AchievementsPredconditionToUnlock.Count > 0) {
                    bool allValid = true;
                    foreach (var precondition in achievement.AchievementsPredconditionToUnlock) {
                        if (!IsAchievementUnlocked(precondition.Id)) {
                            allValid = false;
                            break;
                        }
                    }

                    if (allValid) {
                        Achieve(achievement.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes only IDs still known to the definitions, and only when at least one exists.
        /// Unknown entries trigger an assertion and are skipped, but they stay in achievementIds.
        /// </summary>
        public void RefreshAchievements() {
            var validAchievements = new List<string>();
            foreach (var achievementId in achievementIds) {
                if (GameConfig.ProdDefinitions.Achievements.IdExists(achievementId)) {
                    validAchievements.Add(achievementId);
                } else {
                    Assert.IsTrue(false, "Unknown achievement stored in save: " + achievementId);
                }
            }

            if(validAchievements.Count > 0)
            {
                AchievementManager.UnlockAchievementsWhenReady(validAchievements);
            }
        }

        public bool IsAchievementUnlocked(string _achievementId) {
            // An ID missing from the definitions reports false, even when it is stored in the
            // list.
            return (GameConfig.ProdDefinitions.Achievements.IdExists(_achievementId)) ? AchievementIds.Contains(_achievementId) : false;
        }

        // example of achievement id for chapter badge: achievement_win_chapter_1_silverclaw_easy
        public void AchieveChapterBadge(int _chapterNumber, string _battleshipID, Difficulty _difficulty) {
            var chapterBadgeID = GetChapterBadgeID(_chapterNumber, _battleshipID, _difficulty);
            Achieve(chapterBadgeID);
        }

        private string GetChapterBadgeID(int _chapterNumber, string _battleshipID, Difficulty _difficulty) {
            // The battleship ID loses its first seven characters, and the difficulty is
            // lowercased. An ID shorter than seven characters makes Substring throw
            // ArgumentOutOfRangeException.
            return $"achievement_win_chapter_{_chapterNumber}_{_battleshipID.Substring(7)}_{_difficulty.ToString().ToLower()}";
        }

        public Difficulty GetChapterBadgeCompletionLevel(int _chapterNumber, string _battleshipID) {
            var chapterBadgeID = $"achievement_win_chapter_{_chapterNumber}_{_battleshipID.Substring(7)}";
            // Hard is checked first, so the highest difficulty won is returned. None means no
            // badge exists for that chapter and battleship.
            if (IsAchievementUnlocked(chapterBadgeID + "_hard")) {
                return Difficulty.Hard;
            } else if (IsAchievementUnlocked(chapterBadgeID + "_normal")) {
                return Difficulty.Normal;
            } else if (IsAchievementUnlocked(chapterBadgeID + "_easy")) {
                return Difficulty.Easy;
            } else {
                return Difficulty.None;
            }
        }

        public List<string> ToSerialisableData() {
            // Returns a copy, so changes to the serialised list do not affect the model.
            return new List<string>(achievementIds);
        }

        public static AchievementsModel CreateFromData(List<string> _achievements) {
            var model = new AchievementsModel();
            // Null data yields an empty model. Otherwise the list is copied, not shared.
            if (_achievements != null) {
                model.achievementIds = new List<string>(_achievements);
            }

            return model;
        }
    }
}

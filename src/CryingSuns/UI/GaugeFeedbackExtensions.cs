/*
 * Maps feedback and notification kinds to colours from the game's colour configuration, and
 * notification kinds to an optional sound. Values missing from the switches log a warning and fall
 * back to white or to no sound.
 */
using CryingSuns.Tools.Audio;
using UnityEngine;

namespace CryingSuns.UI
{
    public static class FeedbackColorTypeExtensions
    {
        public static Color ToColor(this FeedbackColorType _feedbackType)
        {
            Color feedbackColor = Color.white;
            switch (_feedbackType)
            {
                // Auto uses the neutral colour here. GaugeFeedback replaces it with the positive
                // or danger colour for signed numeric values.
                case FeedbackColorType.Auto: feedbackColor = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral; break;
                case FeedbackColorType.Positive: feedbackColor = GameConfig.Configuration.ColorsConfiguration.DefaultPositive; break;
                case FeedbackColorType.Neutral: feedbackColor = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral; break;
                case FeedbackColorType.Negative: feedbackColor = GameConfig.Configuration.ColorsConfiguration.DefaultDanger; break;
                default: Debug.LogWarning("Unknaown feedback type : " + _feedbackType); break;
            }
            return feedbackColor;
        }
    }

    public static class NotificaitonTypeExtensions
    {
        public static Color ToColor(this NotificationType _notificationType)
        {
            Color feedbackColor = Color.white;
            switch (_notificationType)
            {
                // Damage and loss events use the danger colour.
                case NotificationType.BattleshipUnderAttack:
                case NotificationType.FirePropagation:
                case NotificationType.HullbarLost:
                case NotificationType.HullStateCritical:
                case NotificationType.UnitDestroyed:
                case NotificationType.UnitUnderAttack:
                    {
                        feedbackColor = GameConfig.Configuration.ColorsConfiguration.DefaultDanger;
                        break;
                    }
                // Enemy-side threats use the enemy colour.
                case NotificationType.BossSuperPower:
                case NotificationType.IncomingDanger:
                case NotificationType.StealthDetected:
                case NotificationType.WeaponLoadedEnemy:
                    {
                        feedbackColor = GameConfig.Configuration.ColorsConfiguration.EnemyColorDefault;
                        break;
                    }
                // Readiness of the player's own weapon uses the primary colour.
                case NotificationType.WeaponLoaded:
                    {
                        feedbackColor = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
                        break;
                    }
                default: Debug.LogWarning("Unknaown feedback type : " + _notificationType); break;
            }
            return feedbackColor;
        }

        public static WwiseEventLinkNames? ToSound(this NotificationType _notificationType)
        {
            // Null means no sound; GaugeFeedback checks HasValue before it triggers anything.
            WwiseEventLinkNames? feedbackSound = null;
            switch (_notificationType)
            {
                // Every listed type except WeaponLoaded shares the same appear sound.
                case NotificationType.BattleshipUnderAttack:
                case NotificationType.BossSuperPower:
                case NotificationType.FirePropagation:
                case NotificationType.HullbarLost:
                case NotificationType.HullStateCritical:
                case NotificationType.IncomingDanger:
                case NotificationType.StealthDetected:
                case NotificationType.UnitDestroyed:
                case NotificationType.UnitUnderAttack:
                case NotificationType.WeaponLoadedEnemy:
                    feedbackSound = WwiseEventLinkNames.Fight_Notification_Appear; break;
                // WeaponLoaded is coloured but silent. Listing it explicitly keeps it out of the
                // default branch, so no warning is logged.
                case NotificationType.WeaponLoaded:
                    feedbackSound = null; break;
                default:
                    {
                        Debug.LogWarning("Unknaown feedback type : " + _notificationType);
                        break;
                    }
            }
            return feedbackSound;
        }
    }
}

/*
 * Shows a chapter badge whose numeral, completion pips, colours and tooltip reflect the best
 * difficulty completed for one chapter and battleship. Init reads the stored completion level from
 * the current save state, then refreshes the numeral, the level visuals and the tooltip. After
 * that, setting Level redraws the visuals only when the value actually changes, and the tooltip is
 * not rebuilt on such later changes.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns
{
    public class ChapterBadgeUI : MonoBehaviour
    {
        [SerializeField] private CanvasGroup badgeContainer = null;
        [SerializeField] private Image background = null;
        [SerializeField] private GameObject rankContainer;
        [SerializeField] private GameObject completionLevelEasy;
        [SerializeField] private GameObject completionLevelNormal;
        [SerializeField] private GameObject completionLevelHard;
        [SerializeField] private TextMeshProUGUI chapterNumberText;
        [SerializeField] private Tooltip tooltip;
        
        private int chapterNumber = 1;
        private string battleshipID;
        private Difficulty level;
        public Difficulty Level
        {
            get => level;
            set {
                bool changed = level != value;
                level = value;
                if (changed)
                    RefreshLevel();
            }
        }

        private Sequence hoverSequence;

        public void Init(int _chapterNumber, string _battleshipID)
        {
            chapterNumber = _chapterNumber;
            battleshipID = _battleshipID;
            // Written to the backing field rather than Level, so the setter's change check is
            // bypassed and RefreshLevel is called explicitly below instead.
            level = GameState.CurrentSaveState.AchievementsModel.GetChapterBadgeCompletionLevel(this.chapterNumber, battleshipID);

            RefreshChapterNumber();
            RefreshLevel();
            RefreshTooltip();
        }

        private void RefreshChapterNumber()
        {
            // Only chapters 1 to 6 get a Roman numeral; any other number leaves the text as it
            // was.
            switch (chapterNumber)
            {
                case 1:
                    chapterNumberText.text = "I";
                    break;
                case 2:
                    chapterNumberText.text = "II";
                    break;
                case 3:
                    chapterNumberText.text = "III";
                    break;
                case 4:
                    chapterNumberText.text = "IV";
                    break;
                case 5:
                    chapterNumberText.text = "V";
                    break;
                case 6:
                    chapterNumberText.text = "VI";
                    break;
            }
        }
        
        private void RefreshLevel()
        {
            var colors = GameConfig.Configuration.ColorsConfiguration;
            
            // Pips are cumulative: Easy shows one, Normal two, Hard all three, and None or any
            // other value shows none.
            completionLevelEasy.SetActive(Level == Difficulty.Easy || Level == Difficulty.Normal || Level == Difficulty.Hard);
            completionLevelNormal.SetActive(Level == Difficulty.Normal || Level == Difficulty.Hard);
            completionLevelHard.SetActive(Level == Difficulty.Hard);

            // Uncompleted badges hide the rank, use darkened neutral colours and half opacity;
            // completed ones use full opacity and the default colours.
            if(Level != Difficulty.None)
            {
                rankContainer.SetActive(true);
                background.color = colors.DefaultBlack;
                chapterNumberText.color = colors.DefaultNeutral;
                badgeContainer.alpha = 1;
            }
            else
            {
                rankContainer.SetActive(false);
                background.color = colors.DefaultNeutral.EDarken(0.875f, 1);
                chapterNumberText.color = colors.DefaultNeutral.EDarken(0.5f, 1);
                badgeContainer.alpha = 0.5f;
            }
        }

        private void RefreshTooltip()
        {
            var battleshipName = i18n.t($"cs.battleship.class.{battleshipID}");
            // Placeholders are passed as name/value pairs; the rank text comes from the current
            // Level, so it reflects the value held at Init time.
            var tooltipText = i18n.t("cs.menu.chapter.achievement", "CHAPTER_NUMBER", chapterNumber.ToString(), "BS_NAME", battleshipName, "DIFFICULTY_RANK", Level.EToRank());
            tooltip.SetTranslatedText(tooltipText);
        }
    }
}

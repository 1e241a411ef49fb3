/*
 * Chooses the three localized strings shown at the top of an outcome panel (window title, header
 * title and header text) for a given outcome context, and keeps the context next to them. The
 * constructor does all the work with one switch: each named context has its own family of
 * translation keys, and any other context falls back to the generic event-outcome keys.
 */
using UnityEngine;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Outcomes
{
    public struct OutcomePanelInfo
    {
        public OutcomeContext outcomeContext;
        public string panelTitle;
        public string panelHeaderTitle;
        public string panelHeaderText;

        /// <summary>
        /// A struct constructor must assign every field, so each case sets all three strings.
        /// </summary>
        public OutcomePanelInfo(OutcomeContext _context)
        {
            outcomeContext = _context;
            switch (_context)
            {
                case OutcomeContext.ExpeditionSuccess:
                    panelTitle = i18n.t("cs.outcome.outcomePanel.expeditionSuccess.panelTitle");
                    panelHeaderTitle = i18n.t("cs.outcome.outcomePanel.expeditionSuccess.panelHeaderTitle");
                    panelHeaderText = i18n.t("cs.outcome.outcomePanel.expeditionSuccess.panelHeaderText");
                    break;
                case OutcomeContext.ExpeditionFailure:
                    panelTitle = i18n.t("cs.outcome.outcomePanel.expeditionFailure.panelTitle");
                    panelHeaderTitle = i18n.t("cs.outcome.outcomePanel.expeditionFailure.panelHeaderTitle");
                    panelHeaderText = i18n.t("cs.outcome.outcomePanel.expeditionFailure.panelHeaderText");
                    break;
                // The retreat-without-scrap context reads the keys named expeditionRetreat.
                case OutcomeContext.ExpeditionRetreatWithoutScrap:
                    panelTitle = i18n.t("cs.outcome.outcomePanel.expeditionRetreat.panelTitle");
                    panelHeaderTitle = i18n.t("cs.outcome.outcomePanel.expeditionRetreat.panelHeaderTitle");
                    panelHeaderText = i18n.t("cs.outcome.outcomePanel.expeditionRetreat.panelHeaderText");
                    break;
                case OutcomeContext.PrepareToFight:
                    panelTitle = i18n.t("cs.outcome.outcomePanel.prepareToFight.panelTitle");
                    panelHeaderTitle = i18n.t("cs.outcome.outcomePanel.prepareToFight.panelHeaderTitle");
                    panelHeaderText = i18n.t("cs.outcome.outcomePanel.prepareToFight.panelHeaderText");
                    break;
                case OutcomeContext.FightVictory:
                    panelTitle = i18n.t("cs.outcome.outcomePanel.fightVictory.panelTitle");
                    panelHeaderTitle = i18n.t("cs.outcome.outcomePanel.fightVictory.panelHeaderTitle");
                    panelHeaderText = i18n.t("cs.outcome.outcomePanel.fightVictory.panelHeaderText");
                    break;
                // A victory in a hostile system reuses the ordinary victory titles and only swaps
                // the header text for a reward line.
                case OutcomeContext.FightVictoryInHostilePOI:
                    panelTitle = i18n.t("cs.outcome.outcomePanel.fightVictory.panelTitle");
                    panelHeaderTitle = i18n.t("cs.outcome.outcomePanel.fightVictory.panelHeaderTitle");
                    panelHeaderText = i18n.t("cs.fight.victory.panel.rewardTextOnHostileSystem");
                    break;
                case OutcomeContext.FightDefeat:
                    panelTitle = i18n.t("cs.outcome.outcomePanel.fightDefeat.panelTitle");
                    panelHeaderTitle = i18n.t("cs.outcome.outcomePanel.fightDefeat.panelHeaderTitle");
                    panelHeaderText = i18n.t("cs.outcome.outcomePanel.fightDefeat.panelHeaderText");
                    break;
                // Any other context, for example Unknown, gets the generic event-outcome texts.
                default:
                    panelTitle = i18n.t("cs.outcome.outcomePanel.eventOutcome.panelTitle"); ;
                    panelHeaderTitle = i18n.t("cs.outcome.outcomePanel.eventOutcome.panelHeaderTitle"); ;
                    panelHeaderText = i18n.t("cs.outcome.outcomePanel.eventOutcome.panelHeaderText"); ;
                    break;
            }
        }
    }
}

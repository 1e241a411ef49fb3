/*
 * Contexts an outcome can arise in; Unknown is 0 and the default, and the others run from 1 to 16
 * in listed order.
 */
namespace CryingSuns.Outcomes
{
	public enum OutcomeContext
	{
		Unknown,

		// Expedition
		ExpeditionSuccess,
		ExpeditionFailure,
		EventOutcome,
		FightDefeat,
		FightVictory,
		FightVictoryInHostilePOI,
		PrepareToFight,
		ExpeditionRetreatWithoutScrap,
		ExpeditionRetreatWithoutInjured,

		// Outofride
		ShopBuy,
		Upgrade,
		MoveBetweenPoi,
		MoveBetweenSystem,
		WaitAndRefuel,

		SunRefuel,
		ShopSell
	}
}

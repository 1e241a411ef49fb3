/*
 * Takes a snapshot of one team's battleship, the squadrons the AI may consider, and the count of
 * deployable squadrons without a linked dock; UpdateFleet refreshes it on each AI tick.
 * EvaluateSituation turns the snapshot into one CombatSituationResult per member for a given
 * situation, starting with the battleship.
 */
using CryingSuns.Fight.AI.Situations;
using CryingSuns.PlayerStatus;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Assertions;

namespace CryingSuns.Fight.AI
{
	public sealed class Fleet : ITeamed
	{
		private List<CombatSituationResult> situationResults = new List<CombatSituationResult>();

		public Team Team { get; private set; }
		public BattleshipStateForFight Battleship { get; private set; }
		public IList<HcoSquadron> SquadronsInBattlefield { get; private set; }
		public int DockedSquadronsCount { get; private set; }

		public Fleet(Team _team, bool _mine)
		{
			Team = _team;
			UpdateFleet(_mine);
		}

		public void UpdateFleet(bool _mine)
		{
			if (Battlefield.Instance == null)
			{
				Assert.IsTrue(false, "UpdateFleet: Trying to update fleet without a battlefield!");
				return;
			}
			Battleship = Battlefield.Instance.GetBattleship(Team);
			// When the battleship is missing, the method returns before touching the squadron
			// list, so the previous snapshot's squadrons remain.
			if (Battleship == null)
			{
				Assert.IsTrue(false, "UpdateFleet: Trying to update fleet without a Battleship!");
				return;
			}
			if (SquadronsInBattlefield == null)
			{
				SquadronsInBattlefield = new List<HcoSquadron>();
			}
			else
			{
				SquadronsInBattlefield.Clear();
			}
			DockedSquadronsCount = 0;
			ReadOnlyCollection<IUpdatable> squadrons = Battlefield.Instance.GetReadOnlyList<HcoSquadron>(Team);
			if (squadrons != null)
			{
				foreach (HcoSquadron squadron in squadrons)
				{
					// The AI's own squadrons are always listed; opposing ones are listed only when
					// visible, and only after being visible for at least MIN_TIME_BEFORE_NOTICING
					// (3 s).
					if (_mine || (squadron.IsVisible && squadron.IsVisibleSince(AIController.MIN_TIME_BEFORE_NOTICING)))
					{
						SquadronsInBattlefield.Add(squadron);
					}
				}
			}
			if (Battleship != null)
			{
				foreach (DeployableSquadron squadron in Battleship.DeployableSquadrons)
				{
					if (squadron.LinkedDock == null)
					{
						DockedSquadronsCount++;
					}
				}
			}
		}

		public ReadOnlyCollection<CombatSituationResult> EvaluateSituation(AbstractCombatSituation situation)
		{
			// The same list is reused on every call, so the returned view changes on the next
			// call; AIController copies it with AddRange straight away.
			situationResults.Clear();
			situationResults.Add(new CombatSituationResult(situation, Battleship));
			foreach (HcoSquadron member in SquadronsInBattlefield)
			{
				situationResults.Add(new CombatSituationResult(situation, member));
			}
			return situationResults.AsReadOnly();
		}
	}
}

/*
 * Tests that a new run's points of interest carry events from the game config, that threatened,
 * patrolled and exit points get events with particular tags, and that playing event dialogs
 * changes the run. PlayUntilChoiceOrEnd drives a DialogModel until it reaches a choice or
 * completes. StartEventDialog registers handlers that store any outcome or fight in the shared
 * static s_outcome. The loop applies that stored outcome to the run, clears it and advances past
 * it. Dispose leaves the scenes after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Dialogs;
using CryingSuns.Events;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.NewGame;
using Xunit;

namespace CryingSuns.Tests.Content
{
	[Collection("Engine")]
	public class EventTests : IDisposable
	{
		/// <summary>
		/// xUnit disposes the class after each test, so the run each test starts is left before the
		/// next one.
		/// </summary>
		public void Dispose() => Scenes.Leave();

		/// <summary>
		/// Pending outcome raised by the dialog's events, null when none is waiting; static so the
		/// handlers and the play loop share it.
		/// </summary>
		private static OutcomeResult? s_outcome;

		// The dialog as the game's dialog controller plays it: its frames show each entry whole, the player's click
		// goes on, an outcome is shown then applied to the run (the outcome screen) before the dialog goes on.
		private static void PlayUntilChoiceOrEnd(DialogModel _dialog)
		{
			// The cap of ten passes keeps a dialog that never completes or reaches a choice from
			// hanging the test.
			for (int i = 0; i < 10 && !_dialog.DialogIsComplete; i++)
			{
				_dialog.Update(60f);
				// Checked after the update and before advancing, so a choice entry stays current
				// for Choose to pick from.
				if (_dialog.DialogIsComplete || _dialog.CurrentEntryHasChoices)
				{
					break;
				}
				_dialog.AdvanceToNextEntry();
				// An outcome raised by the advance is applied once, cleared so it is not applied
				// again, then the dialog is advanced past it.
				if (s_outcome.HasValue)
				{
					GameState.CurrentRunState.ApplyOutcome(s_outcome.Value);
					s_outcome = null;
					_dialog.AdvanceToNextEntry(true);
				}
			}
		}

		// An event's dialog started as the system view starts it, with the randomizer of the point of interest.
		private static DialogModel StartEventDialog(string _eventId)
		{
			EventDefinition definition = GameConfig.GetDefinition<EventDefinition>(DatabaseType.Events, _eventId);
			DialogModel dialog = definition.InstantiateLocalizedDialogModel(GameState.PlayerState.CurrentPOI.Randomizer);
			dialog.OnOutcomeTrigger += _result => s_outcome = _result;
			// A fight is an outcome too (the dialog controller's OnFightCb).
			dialog.OnFightTrigger += _data =>
			{
				// Wrapping the fight data as a one-item outcome sends it through ApplyOutcome like
				// any other outcome.
				OutcomeResult fight = new OutcomeResult();
				fight.Add(OutcomeItemType.Fight, 1, null, _data);
				s_outcome = fight;
			};
			// Callers receive the dialog already stopped at its first choice or at its end.
			PlayUntilChoiceOrEnd(dialog);
			return dialog;
		}

		private static void Choose(DialogModel _dialog, int _choice)
		{
			// _choice is a zero-based index into the current entry's choices; play then goes on to
			// the next choice or the end.
			_dialog.SelectChoiceEntry(_dialog.CurrentEntry.ChoiceEntries[_choice]);
			PlayUntilChoiceOrEnd(_dialog);
		}

		[Fact]
		public void ArrivingInASystemAndVisitingTwoPointsOfInterestReachesTheirEvents()
		{
			Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			// First throws if no connected normal system has at least two points of interest,
			// failing the test.
			NavigationSystem system = player.CurrentSystem.ConnectedSystems
				.First(_system => _system.Type == SystemType.Normal && _system.POICount >= 2);
			player.ChangeCurrentSystem(system);

			foreach (POI poi in system.PointsOfInterest.Take(2))
			{
				player.ChangeCurrentPOI(poi);
				Assert.True(poi.HasEvent);
				// The event must be one of the config's defined events, and its first entry must
				// have text.
				Assert.Contains(poi.EventDefinition, GameConfig.Definitions.Events);
				Assert.NotEmpty(poi.EventDefinition.GetLocalizedDialog().Entries[0].RawText);
			}
		}

		[Fact]
		public void AThreatenedAPatrolledAndTheExitPointOfInterestReachTheirOwnKindsOfEvents()
		{
			Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			NavigationGraph graph = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph;
			NavigationSystem[] systems = graph.Where(_system => _system.Type == SystemType.Normal).ToArray();

			// Takes the first point of interest with a potential threat from any normal system.
			POI threatened = systems.SelectMany(_system => _system.PointsOfInterest).First(_poi => _poi.HasPotentialThreat());
			player.ChangeCurrentSystem(threatened.ParentSystem);
			player.ChangeCurrentPOI(threatened);
			// An anomaly: a fight or a find, never a bad one at the start of a run.
			Assert.True(threatened.EventDefinition.HasTag("forced-fight") || threatened.EventDefinition.HasTag("outcome=positive"));

			// A system other than the threatened one, forced to a suspicious alert level before
			// the player enters it.
			NavigationSystem patrolled = systems.First(_system => _system != threatened.ParentSystem);
			patrolled.ForceAlertLevel(NavigationAlertLevel.Suspicious);
			player.ChangeCurrentSystem(patrolled);
			player.ChangeCurrentPOI(patrolled.Sun);
			Assert.True(patrolled.Sun.EventDefinition.HasTag("local-ruler=police"));

			player.ChangeCurrentSystem(graph.EndSystem);
			player.ChangeCurrentPOI(graph.EndSystem.Sun);
			Assert.True(graph.EndSystem.Sun.EventDefinition.HasTag("boss"));
		}

		[Fact]
		public void ADialogsChoicesLeadToOutcomesThatChangeTheRunAndOneIsRefusedByItsCondition()
		{
			Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			// Baseline values recorded before any dialog, so each later check is a relative gain.
			int scrap = player.Scrap, fuel = player.Fuel, commandos = player.Commandos;

			DialogModel freighter = StartEventDialog("derelict-freighter_event");
			IList<DialogChoiceEntry> choices = freighter.CurrentEntry.ChoiceEntries;
			// The second choice has a condition that is unmet at the start of a run, so the test
			// picks the first.
			Assert.True(choices[1].IsConditional);
			Assert.False(choices[1].AllConditionsAreFullfilled(GameState.CurrentRunState, freighter.SeenTriggers));
			Choose(freighter, 0);

			Assert.True(freighter.DialogIsComplete);
			Assert.True(player.Scrap > scrap);
			Assert.True(player.Fuel > fuel);
			Assert.True(player.Commandos > commandos);

			int officers = player.Battleship.Officers.Count;
			// The same event played twice: its first choice adds exactly one officer, its second
			// breaks exactly one hull part.
			Choose(StartEventDialog("escape-pod_event"), 0);
			Assert.Equal(officers + 1, player.Battleship.Officers.Count);

			int hull = player.Battleship.BattleshipLife.GetNonBrokenHullPartCount();
			Choose(StartEventDialog("escape-pod_event"), 1);
			Assert.Equal(hull - 1, player.Battleship.BattleshipLife.GetNonBrokenHullPartCount());
		}

		[Fact]
		public void AnAmbushsDialogEndsInOneOfTheShippedFights()
		{
			Scenes.StartNewRun();
			FightDescriptor fight = null;
			// The command center makes the fight that the outcome brings.
			GameState.CurrentRunState.OnFightGenerated += _data => fight = new FightDescriptor(GameState.PlayerState.CurrentPOI.Randomizer.CreateChild(-1), _data);

			Assert.True(StartEventDialog("ambush_event").DialogIsComplete);
			Assert.Contains(fight.FightDefinition, GameConfig.GetDatabase<GenericDatabase<FightDefinition>>(DatabaseType.FightConfigurations));
		}
	}
}

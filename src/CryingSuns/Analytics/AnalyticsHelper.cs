/*
 * Each public method builds a key-value dictionary from the current game state (chapter, run,
 * player resources, battleship) and passes it to Record. Record formats the dictionary as one
 * line, logs it and pushes it into a bounded queue of the latest lines. AddFullPlayerData reads
 * the same state plus that queue. The Add*Data helpers check GameState first and skip the keys
 * they cannot fill, so calls outside a run produce fewer keys.
 */
using System.Collections.Generic;
using System.Text;
using CryingSuns.Events;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Analytics
{
	/// <summary>
	/// Records the game's analytics events (run start and end, outcomes, events shown, resources when leaving a system):
	/// each is logged and kept among the latest ones, which go with the player data of a bug report.
	/// </summary>
	public static class AnalyticsHelper
	{
		/// <summary>
		/// Only the latest 20 lines are kept; older ones are dropped in arrival order.
		/// </summary>
		private const int MAX_RECORDED_EVENTS = 20;

		private static readonly Queue<string> recordedEvents = new Queue<string>(MAX_RECORDED_EVENTS);

		public static void Runstart()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			AddRunData(data);
			AddBattleshipData(data);
			Record(AnalyticsEventType.run_start, data);
		}

		public static void RunGameOver(RunState.GameOverType _gameOverType)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["game_over_type"] = _gameOverType.ToString();
			AddRunData(data);
			AddResourcesData(data);
			Record(AnalyticsEventType.run_game_over, data);
		}

		public static void OutcomeResult(OutcomeResult _outcomeResult)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["context"] = _outcomeResult.OutcomeResultContext.ToString();
			data["scrap"] = _outcomeResult.ScrapAmount;
			data["fuel"] = _outcomeResult.FuelAmount;
			data["commandos"] = _outcomeResult.CommandosAmount;
			data["items"] = _outcomeResult.ToString();
			Record(AnalyticsEventType.outcome_result, data);
		}

		public static void EventShown(EventDefinition _eventDefinition)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			// A null definition records event_id as null instead of reading Id. Describe then
			// prints nothing after the key.
			data["event_id"] = _eventDefinition != null ? _eventDefinition.Id : null;
			AddRunData(data);
			Record(AnalyticsEventType.event_shown, data);
		}

		public static void LeaveResourcesSummary()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			AddRunData(data);
			AddResourcesData(data);
			Record(AnalyticsEventType.leave_system_summary, data);
		}

		/// <summary>
		/// Fills _data with everything known of the player's game: run, resources, battleship, and the latest events.
		/// </summary>
		public static void AddFullPlayerData(Dictionary<string, object> _data)
		{
			// The helpers write with the indexer, so they overwrite any keys the caller already
			// set under the same names.
			AddRunData(_data);
			AddResourcesData(_data);
			AddBattleshipData(_data);
			_data["latest_events"] = recordedEvents.EToReadableString();
		}

		private static void AddRunData(Dictionary<string, object> _data)
		{
			// The chapter is always written; sector, difficulty and seed are written only while a
			// run exists, and seed only when the run has a randomizer.
			_data["chapter"] = GameState.CurrentChapterNumber;
			if (GameState.HasCurrentRunState)
			{
				RunState runState = GameState.CurrentRunState;
				_data["sector"] = runState.SectorNumber;
				_data["difficulty"] = runState.CurrentDifficulty.ToString();
				if (runState.currentRunRandomizer != null)
				{
					_data["seed"] = runState.currentRunRandomizer.Seed;
				}
			}
		}

		private static void AddResourcesData(Dictionary<string, object> _data)
		{
			if (GameState.HasPlayerState)
			{
				PlayerState playerState = GameState.PlayerState;
				_data["fuel"] = playerState.Fuel;
				_data["scrap"] = playerState.Scrap;
				_data["commandos"] = playerState.Commandos;
				_data["total_scrap_won"] = playerState.totalScrapWon;
				_data["total_fuel_won"] = playerState.totalFuelWon;
				_data["total_commandos_won"] = playerState.totalCommandosWon;
				_data["poi_visited"] = playerState.totalRunDifferentPoiVisited;
			}
		}

		private static void AddBattleshipData(Dictionary<string, object> _data)
		{
			if (GameState.HasBattleship)
			{
				BattleshipState battleship = GameState.PlayerState.Battleship;
				_data["battleship"] = battleship.BattleShipId;
				// Written as non-broken over total parts. For example, 7/10 means three of ten
				// hull parts are broken.
				_data["hull_bars"] = battleship.BattleshipLife.GetNonBrokenHullPartCount() + "/" + battleship.BattleshipLife.GetHullPartCount();

				List<string> officers = new List<string>();
				foreach (OfficerState officer in battleship.Officers)
				{
					// Each officer is listed by id, with " (hurt)" appended when damaged;
					// squadrons below are marked " (wrecked)" the same way.
					officers.Add(officer.Id + (officer.Damaged ? " (hurt)" : ""));
				}
				_data["officers"] = officers.EToReadableString();

				List<string> squadrons = new List<string>();
				foreach (SquadronState squadron in battleship.Squadrons)
				{
					squadrons.Add(squadron.Id + (squadron.Wrecked ? " (wrecked)" : ""));
				}
				_data["squadrons"] = squadrons.EToReadableString();

				List<string> weapons = new List<string>();
				foreach (BattleshipWeaponState weapon in battleship.Weapons)
				{
					weapons.Add(weapon.Id);
				}
				_data["weapons"] = weapons.EToReadableString();

				List<string> auxiliarySystems = new List<string>();
				foreach (AuxiliarySystem auxiliarySystem in battleship.AuxiliarySystems)
				{
					auxiliarySystems.Add(auxiliarySystem.Type.ToString());
				}
				_data["auxiliary_systems"] = auxiliarySystems.EToReadableString();
			}
		}

		private static void Record(AnalyticsEventType _eventType, Dictionary<string, object> _data)
		{
			string line = _eventType + " " + Describe(_data);
			// Drops the oldest lines until there is room, so the queue holds at most 20 after the
			// Enqueue. With 20 already stored, the oldest line goes.
			while (recordedEvents.Count >= MAX_RECORDED_EVENTS)
			{
				recordedEvents.Dequeue();
			}
			recordedEvents.Enqueue(line);
			Debug.Log("[Analytics] " + line);
		}

		private static string Describe(Dictionary<string, object> _data)
		{
			// Entries appear in dictionary enumeration order. For example, a run start gives a
			// line like "run_start {chapter: 2, sector: 3, ...}".
			StringBuilder builder = new StringBuilder("{");
			bool first = true;
			foreach (KeyValuePair<string, object> entry in _data)
			{
				if (!first)
				{
					builder.Append(", ");
				}
				first = false;
				builder.Append(entry.Key).Append(": ").Append(entry.Value);
			}
			return builder.Append("}").ToString();
		}
	}
}

/*
 * Enumerates every route through a dialog by replaying it on a fresh DialogModel for each route
 * and recording, per route, which choice was taken at each choice entry and which outcome ids
 * fired. BuildAllPossiblePathSummary sets up a throwaway game run and takes a first pass that
 * prefers choice 0 and a win at every step. It then repeatedly asks the last summary for the next
 * route, which works like a depth-first search: find the deepest step with an untried alternative,
 * replay the earlier steps exactly, take the alternative, then fall back to choice 0 and a win.
 * Outcomes are collected through the model's trigger events, and can then be priced in scrap.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Tools;
using CryingSuns.Outcomes;
using CryingSuns.Fight;
using UnityEngine.Assertions;
using UnityEngine;

namespace CryingSuns.Dialogs
{
	public class SimulatedDialogPathSummary
	{
		/// <summary>
		/// Placed in pathOutcomes in place of a real outcome id whenever a fight is triggered, so
		/// GetEarningScrapEquivalence can price it without a database lookup.
		/// </summary>
		public const string FIGHT_OUTCOME_ID = "##fightOutcome##";

		public const int MAXIMUM_PATH_CHECK_BY_EVENT = 50;

		private DialogDefinition dialogDefinition;

		private DialogModel dialogModel;

		/// <summary>
		/// Kept in step with choiceHolders: entry i of each list describes the same choice point,
		/// and both are appended together in NextStep.
		/// </summary>
		private List<StepChoice> choiceTakenByStep = new List<StepChoice>();

		private List<DialogEntry> choiceHolders = new List<DialogEntry>();

		private List<string> pathOutcomes = new List<string>();

		public List<StepChoice> ChoiceIndexTakenByStep
		{
			get
			{
				return choiceTakenByStep;
			}
		}

		public List<string> PathOutcomes
		{
			get
			{
				return pathOutcomes;
			}
		}

		/// <summary>
		/// Per-route counters filled in NextStep: positive non-risky picks, risky picks resolved as
		/// a win, and risky picks resolved as a loss.
		/// </summary>
		public int positiveChoiceCount;

		public int riskyWinChoiceCount;

		public int riskyloseChoiceCount;

		private SimulatedDialogPathSummary(DialogDefinition _dialogDefinition)
		{
			dialogDefinition = _dialogDefinition;
		}

		public override string ToString()
		{
			string text = "[";

			for(int i = 0; i < ChoiceIndexTakenByStep.Count; i++)
			{
				StepChoice _choice = ChoiceIndexTakenByStep[i];
				// The recorded choiceIndex is the one actually selected, which NextStep may have
				// moved past already-used choices, so it indexes the holder entry correctly.
				DialogChoiceEntry dialogChoiceEntry = choiceHolders[i].ChoiceEntries[_choice.choiceIndex];
				string value;
				if(_choice.isRisky)
				{
					value = dialogChoiceEntry.GetFirstTriggerOfType(DialogTriggerType.WinFail).TriggerData;

					// WinFail data holds the win and fail targets separated by '|'; the label is
					// the branch taken, e.g. "DIALOG_A|DIALOG_B" on a win gives "A+".
					string[] winLose = value.Split('|');
					if(_choice.isWin)
					{
						value = winLose[0] + "+";
					}
					else
					{
						value = winLose[1] + "-";
					}
				}
				else
				{
					value = dialogChoiceEntry.GetFirstTriggerOfType(DialogTriggerType.GoToBookmark).TriggerData;
				}
				value = value.Replace("DIALOG_", "").Replace("#1", "");

				text += value;
				if(i != ChoiceIndexTakenByStep.Count - 1)
				{
					text += " - ";
				}
			}

			text += "] outcomes(" + PathOutcomes.EToReadableString() + ")";
			return text;
		}

		private void InitAsFirstPass()
		{
			int stepCount = 0;

			// The seed and the Update call must match GetNextPathSummary so replayed steps reach
			// the same entries. Handlers are attached after the update, so any outcome fired
			// during it is not recorded.
			dialogModel = new DialogModel(dialogDefinition, new SeededRandomizer(-1, 0), 23f);
			dialogModel.Update(100f);
			dialogModel.OnOutcomeTrigger += OnOutcomeTriggerCb;
			dialogModel.OnFightTrigger += OnFightTriggerCb;

			// Choice 0 as a win is only a preference; NextStep moves to the next unused choice
			// when needed.
			while(NextStep(new StepChoice(0, true)))
			{
				stepCount++;

				if(stepCount > 100)
				{
					Assert.IsTrue(false, "Exited dialog simulation before reaching end after " + stepCount + " entries");
					break;
				}
			}
		}

		private void OnOutcomeTriggerCb(OutcomeResult _outcomeResult)
		{
			// A trigger can carry several ids joined by '&'; e.g. "a & b" is stored as "a" and
			// "b", and empty pieces are dropped.
			string[] outcomeIds = _outcomeResult.Ids.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

			foreach(string id in outcomeIds)
			{
				pathOutcomes.Add(id.Trim());
			}
		}

		private void OnFightTriggerCb(string _fightString)
		{
			pathOutcomes.Add(FIGHT_OUTCOME_ID);
		}

		private bool HasReachedChoiceEndAtStep(int _stepToCheck)
		{
			StepChoice? nextStep = GetNextIndicesForStep(_stepToCheck);
			bool nothingLeft = nextStep == null;

			return nothingLeft;
		}

		private int GetFirstStepNotAtEnd()
		{
			// Walks back from the last step and returns the deepest one with an alternative left,
			// or -1 once every step is exhausted.
			int firstUnvisitedStep = choiceTakenByStep.Count - 1;

			while(firstUnvisitedStep >= 0 && HasReachedChoiceEndAtStep(firstUnvisitedStep))
			{
				firstUnvisitedStep--;
			}

			return firstUnvisitedStep;
		}


		private StepChoice? GetNextIndicesForStep(int _stepToCheck)
		{
			// Candidates are, in order: the same risky choice as a loss if the step was taken as a
			// win, then every later choice index. Choices already taken at earlier visits of this
			// same entry, which happen when the dialog loops back to it, are removed. The first
			// candidate left is returned, or null. E.g. a risky index 1 taken as a win yields (1,
			// loss) before index 2.
			StepChoice choice = choiceTakenByStep[_stepToCheck];
			DialogEntry holder = choiceHolders[_stepToCheck];
			bool wasWinChoice = choice.isWin;

			List<StepChoice> possibleSteps = new List<StepChoice>();

			//get all untaken steps from current available step
			for(int index = choice.choiceIndex; index < holder.ChoiceEntryCount; index++)
			{
				if(index == choice.choiceIndex)
				{
					if(wasWinChoice)
					{
						possibleSteps.Add(new StepChoice(index, false));
					}
				}
				else
				{
					DialogChoiceEntry entry = choiceHolders[_stepToCheck].ChoiceEntries[index];

					possibleSteps.Add(new StepChoice(index, entry.Risky ? true : default(bool?)));

					if(choice.isRisky)
					{
						possibleSteps.Add(new StepChoice(index, true));
					}
				}
			}

			//remove steps that where already taken
			for(int index = 0; index < _stepToCheck; index++)
			{
				if(choiceHolders[_stepToCheck] == choiceHolders[index])
				{
					StepChoice takenStep = choiceTakenByStep[index];

					possibleSteps.Remove(takenStep);
				}
			}

			//return first available step (or null)
			return possibleSteps.Count > 0 ? possibleSteps[0] : default(StepChoice?);
		}

		private SimulatedDialogPathSummary GetNextPathSummary()
		{
			SimulatedDialogPathSummary newSummary = null;
			int firstUnvisitedStep = GetFirstStepNotAtEnd();

			// At -1 no route remains, so null is returned and BuildAllPossiblePathSummary stops.
			if(firstUnvisitedStep >= 0)
			{
				newSummary = new SimulatedDialogPathSummary(dialogDefinition);

				newSummary.dialogModel = new DialogModel(dialogDefinition, new SeededRandomizer(-1, 0), 23f);
				newSummary.dialogModel.Update(100f);
				newSummary.dialogModel.OnOutcomeTrigger += newSummary.OnOutcomeTriggerCb;
				newSummary.dialogModel.OnFightTrigger += newSummary.OnFightTriggerCb;

				StepChoice choice;
				int step = 0;
				do
				{
					// Steps before the branch point copy this route so the new model reaches the
					// same entry. At that point the alternative is taken, and after it the default
					// is used again.
					if(step < firstUnvisitedStep)
					{
						choice = choiceTakenByStep[step];
					}
					else if(step == firstUnvisitedStep)
					{
						choice = GetNextIndicesForStep(step).Value;
					}
					else
					{
						choice = new StepChoice(0, true);
					}

					step++;

					// Caps the replay at 100 choices; a warning is logged and the partial route is
					// returned.
					if(step > 100)
					{
						Debug.LogWarning("Exited dialog simulation before reaching end after " + step + " entries");
						break;
					}
				}
				while(newSummary.NextStep(choice));
			}

			return newSummary;
		}

		public bool HasSamePath(SimulatedDialogPathSummary simulation)
		{
			if(simulation.ChoiceIndexTakenByStep.Count != ChoiceIndexTakenByStep.Count)
			{
				return false;
			}

			for(int i = 0; i < ChoiceIndexTakenByStep.Count; i++)
			{
				StepChoice choice = ChoiceIndexTakenByStep[i];
				StepChoice otherChoice = simulation.ChoiceIndexTakenByStep[i];

				// Steps are compared through StepChoice.ToString, so two choices count as the same
				// when their text matches.
				if(choice.ToString() != otherChoice.ToString())
				{
					return false;
				}
			}

			return true;
		}

		private bool NextStep(StepChoice _choice)
		{
			int step = 0;
			bool wasNullEntry = true;

			// Moves through entries without choices until the dialog ends or a choice is shown.
			// Deferred triggers run only when the previous advance left the current entry
			// unchanged, so the first advance never runs them.
			while(dialogModel.DialogIsComplete == false && dialogModel.CurrentEntry.HasChoiceEntries == false)
			{
				DialogEntry previousEntry = dialogModel.CurrentEntry;
				bool runDeferedTriggers = wasNullEntry == false && dialogModel.HasDeferredTriggerLeft();

				dialogModel.AdvanceToNextEntry(runDeferedTriggers);
				wasNullEntry = dialogModel.CurrentEntry != previousEntry;

				step++;

				if(step > 100)
				{
					Assert.IsTrue(false, "Exited dialog simulation NextStep before reaching end after " + step + " AdvanceToNextEntry calls, stuck at " + dialogModel.CurrentEntry);
					break;
				}
			}

			if(dialogModel.CurrentEntry.HasChoiceEntries)
			{
				Assert.IsTrue(_choice.choiceIndex < dialogModel.CurrentEntry.ChoiceEntries.Count, "Starting index should not be greater then choice count !");

				DialogChoiceEntry choiceEntry = dialogModel.CurrentEntry.ChoiceEntries[_choice.choiceIndex];

				int choiceCount = dialogModel.CurrentEntry.ChoiceEntries.Count;
				// The index just before the start, cyclically; e.g. start 0 with 3 choices gives
				// 2, so the scan below checks each choice at most once.
				int lastFailedChoiceIndex = (_choice.choiceIndex + choiceCount - 1) % choiceCount;

				//skip taken choices
				while(dialogModel.WasChoiceAlreadySelected(choiceEntry))
				{
					_choice.choiceIndex = (_choice.choiceIndex + 1) % choiceCount;
					choiceEntry = dialogModel.CurrentEntry.ChoiceEntries[_choice.choiceIndex];
					// We made a complete loop and couldn't find anywhere we haven't been yet!
					if(_choice.choiceIndex == lastFailedChoiceIndex)
						break;
				}

				// Every choice here is already used; if the dialog has not ended the route cannot
				// go on, so false stops the caller's loop.
				if(dialogModel.WasChoiceAlreadySelected(choiceEntry))
				{
					if(dialogModel.DialogIsComplete == false)
					{
						Assert.IsTrue(dialogModel.DialogIsComplete, "Simulation is stuck after trying all choices! ");

						return false;
					}
				}
				else
				{
					// Recorded before SelectChoiceEntry changes CurrentEntry, so the holder is the
					// entry the choice belongs to.
					choiceHolders.Add(dialogModel.CurrentEntry);

					if(choiceEntry.Risky)
					{
						_choice.isRisky = true;

						if(_choice.isWin)
						{
							riskyWinChoiceCount++;
						}
						else
						{
							riskyloseChoiceCount++;
						}
					}
					else
					{
						if(choiceEntry.Type == DialogChoiceEntryType.Positive)
						{
							positiveChoiceCount++;
						}
						// The choice is rebuilt with a null second argument so win or loss plays
						// no part in a non-risky step.
						_choice = new StepChoice(_choice.choiceIndex, default(bool?));
					}

					dialogModel.SelectChoiceEntry(choiceEntry, _choice.isWin);
					choiceTakenByStep.Add(_choice);
				}
			}

			// True means another choice point may follow, so the caller calls NextStep again.
			return dialogModel.DialogIsComplete == false;
		}

		public float GetEarningScrapEquivalence(int _sectorNumber = 1)
		{
			float earningScrap = 0;

			foreach(string outcomeId in pathOutcomes)
			{
				if(outcomeId == FIGHT_OUTCOME_ID)
				{
					earningScrap += OutcomeItemType.Fight.EquivalentScrapValue(_sectorNumber);
				}
				else
				{
					// Each id other than the fight marker must resolve to an OutcomeDefinition;
					// its average scrap value for the sector is added.
					OutcomeDefinition outcome = GameConfig.GetDefinition<OutcomeDefinition>(DatabaseType.Outcomes, outcomeId);

					earningScrap += outcome.GetAverageEquivalentScrapValue(_sectorNumber);
				}
			}

			return earningScrap;
		}

		public static List<SimulatedDialogPathSummary> BuildAllPossiblePathSummary(DialogDefinition _eventDefinition)
		{
			List<SimulatedDialogPathSummary> allPossibleSimulations = new List<SimulatedDialogPathSummary>();

			SimulatedDialogPathSummary simulation = null;
			SimulatedDialogPathSummary prevSimulation = null;
			try
			{
				// Builds a fresh save and run with a player ship so the dialog model has game
				// state to act on; the run is ended once enumeration finishes.
				GameState.NewSaveState();
				GameState.StartNewRun();
				GameState.CurrentRunState.SetBattleShip("player-empire", new List<OfficerDefinition>() { });
				int simulationCount = 0;

				simulation = new SimulatedDialogPathSummary(_eventDefinition);
				simulation.InitAsFirstPass();

				while(simulation != null)
				{
					allPossibleSimulations.Add(simulation);

					prevSimulation = simulation;
					simulation = null;
					simulation = prevSimulation.GetNextPathSummary();

					simulationCount++;
					// The check comes after adding, so at most 51 summaries are returned; the 52nd
					// is only shown in the warning.
					if(simulationCount > MAXIMUM_PATH_CHECK_BY_EVENT)
					{
						Debug.LogWarning(_eventDefinition.Id + ": Exited dialog simulation before testing all possible paths after " + simulationCount + " different paths, last simulation was: " + simulation);

						break;
					}
				}

				GameState.EndRun(RunState.GameOverType.returnToMenu);
			}
			catch(Exception e)
			{
				string debugMessage;

				// Names the route being built, or the last finished one, to show where the failure
				// happened; the routes gathered so far are still returned.
				if(simulation != null)
				{
					debugMessage = "Path: " + simulation.ToString();
				}
				else if(prevSimulation != null)
				{
					debugMessage = "PrevPath: " + prevSimulation.ToString();
				}
				else
				{
					debugMessage = "No pass summary";
				}

				Exception wrapExc = new Exception("------------------------------- Error during simulation | " + debugMessage, e);
				Debug.LogException(wrapExc);

				Assert.IsTrue(false, wrapExc.Message);
			}

			return allPossibleSimulations;
		}
	}
}

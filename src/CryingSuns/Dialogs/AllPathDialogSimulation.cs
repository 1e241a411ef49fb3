/*
 * Enumerates every path through a dialog and summarises the outcomes along it, so callers can ask
 * about rewards and risk. StepChoice stores one step of a path: a choice index plus an optional
 * risky result, written as text like "3", "3+" or "3-". AllPathDialogSimulation can only be
 * created through RunSimulation, which fills its list from
 * SimulatedDialogPathSummary.BuildAllPossiblePathSummary. The earning queries sort the paths by
 * their counts of positive, risky-win and risky-loss choices, then take a maximum or an average
 * per sector. The IList members pass through to the inner list, except Add, which first rejects a
 * duplicate path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Dialogs
{
    /// <summary>
    /// This struct was called action before, but actions are an official class in C# it was confusing
    /// Class Step would be weird since this is has no identity, so its just a StepChoice
    /// If you read this and know how to find a better name that fit better then go in this file and rename every occurrences :)
    /// </summary>
    public struct StepChoice
    {
        /// <summary>
        /// usually between 0-5 because there may be maximum 6 choices
        /// </summary>
        public int choiceIndex;
        public bool isWin;
        public bool isRisky;

        /// <summary>
        /// Passing a win flag at all marks the step as risky, and isWin can only be true when it is
        /// risky: (2) is a plain step, (2, false) is a risky loss and (2, true) is a risky win.
        /// </summary>
        public StepChoice(int _choiceIndex, bool? _isWin = null)
        {
            choiceIndex = _choiceIndex;
            isRisky = _isWin.HasValue;
            isWin = isRisky && _isWin.Value;
        }

        public override string ToString()
        {
            // Produces the text that the string conversion reads back: index 4 as a risky win
            // gives "4+", as a risky loss "4-", and as a plain step "4".
            return $"{choiceIndex}{(isRisky ? (isWin ? "+" : "-") : "")}";
        }

        /// <summary>
        /// Only the last character is checked for a sign and removed before parsing, so "12-" gives
        /// index 12 as a risky loss. After stripping the sign, int.Parse throws if what is left is
        /// not an integer.
        /// </summary>
        public static implicit operator StepChoice(string _s)
        {
            bool? isWin= null;
            if (_s[_s.Length - 1] == '-')
            {
                isWin = false;
                _s = _s.Substring(0, _s.Length - 1);
            }
            else if (_s[_s.Length - 1] == '+')
            {
                isWin = true;
                _s = _s.Substring(0, _s.Length - 1);
            }

            return new StepChoice(int.Parse(_s), isWin);
        }
    }

    /// <summary>
    /// It is composed of multiple smaller ( only one choice away ) <see cref="SimulatedDialogPathSummary"/>
    /// </summary>
    public class AllPathDialogSimulation : IList<SimulatedDialogPathSummary>
    {
        /// <summary>
        /// Set only by RunSimulation, because the constructor is private and no other code path
        /// assigns this list.
        /// </summary>
        private List<SimulatedDialogPathSummary> allPathSummaries;

        private AllPathDialogSimulation()
        {
        }

        public static AllPathDialogSimulation RunSimulation(DialogDefinition _dialogDefinition)
        {
            AllPathDialogSimulation sim = new AllPathDialogSimulation();
            sim.allPathSummaries = SimulatedDialogPathSummary.BuildAllPossiblePathSummary(_dialogDefinition);
            return sim;
        }

        /// <summary>
        /// Only a risky win counts here, so a set of paths whose risky choices all lose returns
        /// false.
        /// </summary>
        public bool HasRisky()
        {
            foreach (SimulatedDialogPathSummary pathSummary in allPathSummaries)
            {
                if (pathSummary.riskyWinChoiceCount > 0)
                    return true;
            }

            return false;
        }

        public bool HasPositive()
        {
            foreach (SimulatedDialogPathSummary pathSummary in allPathSummaries)
            {
                if (pathSummary.positiveChoiceCount > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only fully normal paths count: no positive choice and no risky choice of either kind.
        /// Such paths can still lose resources, so the maximum may be negative. float.MinValue
        /// marks that nothing matched, and in that case the method returns 0.
        /// </summary>
        public float GetNormalMaxEarningForSector(int _sectorId)
        {
            // yup also normal choices might have risky outcome ( - X scraps/ For Refugees choices )
            float max = float.MinValue;
            foreach (SimulatedDialogPathSummary pathSummary in allPathSummaries)
            {
                if (pathSummary.positiveChoiceCount == 0 && pathSummary.riskyloseChoiceCount == 0 &&
                    pathSummary.riskyWinChoiceCount == 0)
                {
                    float earn = pathSummary.GetEarningScrapEquivalence(_sectorId);
                    if (earn > max)
                        max = earn;
                }
            }

            if (max != float.MinValue)
                return max;

            return 0;
        }

        /// <summary>
        /// Averages the paths that have at least one positive choice and no risky one. For example,
        /// two such paths earning 10 and 30 give 20, and no such path gives 0 instead of a division
        /// by zero.
        /// </summary>
        public float GetPositiveAverageEarningForSector(int _sectorId)
        {
            float average = 0.0f;
            int count = 0;

            foreach (SimulatedDialogPathSummary pathSummary in allPathSummaries)
            {
                if (pathSummary.positiveChoiceCount > 0 && pathSummary.riskyloseChoiceCount == 0 &&
                    pathSummary.riskyWinChoiceCount == 0)
                {
                    count += 1;
                    average += pathSummary.GetEarningScrapEquivalence(_sectorId);
                }
            }

            if (count != 0)
                return average / (float) count;

            return 0;
        }

        /// <summary>
        /// Averages only the paths whose risky choices all win and that have no positive choice, so
        /// a path that mixes a win and a loss is left out.
        /// </summary>
        public float GetRiskyWinEarningForSector(int _sectorId)
        {
            float average = 0.0f;
            int count = 0;

            foreach (SimulatedDialogPathSummary pathSummary in allPathSummaries)
            {
                if (pathSummary.positiveChoiceCount == 0 && pathSummary.riskyloseChoiceCount == 0 &&
                    pathSummary.riskyWinChoiceCount > 0)
                {
                    count += 1;
                    average += pathSummary.GetEarningScrapEquivalence(_sectorId);
                }
            }

            if (count != 0)
                return average / (float) count;

            return 0;
        }

        /// <summary>
        /// The mirror of the risky-win average: it takes paths with only risky losses and no
        /// positive choice, and returns 0 when none qualify.
        /// </summary>
        public float GetRiskyLossEarningForSector(int _sectorId)
        {
            float average = 0.0f;
            int count = 0;

            foreach (SimulatedDialogPathSummary pathSummary in allPathSummaries)
            {
                if (pathSummary.positiveChoiceCount == 0 && pathSummary.riskyloseChoiceCount > 0 &&
                    pathSummary.riskyWinChoiceCount == 0)
                {
                    count += 1;
                    float earn = pathSummary.GetEarningScrapEquivalence(_sectorId);
                    average += earn;
                }
            }

            if (count != 0)
            {
                return average / (float) count;
            }

            return 0;
        }
        
        public int IndexOf(SimulatedDialogPathSummary item)
        {
            return ((IList<SimulatedDialogPathSummary>) allPathSummaries).IndexOf(item);
        }

        public void Insert(int index, SimulatedDialogPathSummary item)
        {
            ((IList<SimulatedDialogPathSummary>) allPathSummaries).Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            ((IList<SimulatedDialogPathSummary>) allPathSummaries).RemoveAt(index);
        }

        /// <summary>
        /// Checks the new item against every stored summary with HasSamePath before adding it. On a
        /// match it throws, naming the path, the index where it already sits and the index where it
        /// would have gone, which is Count.
        /// </summary>
        public void Add(SimulatedDialogPathSummary item)
        {
            foreach (SimulatedDialogPathSummary a in allPathSummaries)
            {
                if (a.HasSamePath(item))
                {
                    int index = this.allPathSummaries.IndexOf(a);
                    throw new Exception(
                        $"Trying to add Twice the same path {a.ChoiceIndexTakenByStep.EToReadableString()} at {index} and {this.allPathSummaries.Count}");
                }
            }

            ((IList<SimulatedDialogPathSummary>) allPathSummaries).Add(item);
        }

        public void Clear()
        {
            ((IList<SimulatedDialogPathSummary>) allPathSummaries).Clear();
        }

        public bool Contains(SimulatedDialogPathSummary item)
        {
            return ((IList<SimulatedDialogPathSummary>) allPathSummaries).Contains(item);
        }

        public void CopyTo(SimulatedDialogPathSummary[] array, int arrayIndex)
        {
            ((IList<SimulatedDialogPathSummary>) allPathSummaries).CopyTo(array, arrayIndex);
        }

        public bool Remove(SimulatedDialogPathSummary item)
        {
            return ((IList<SimulatedDialogPathSummary>) allPathSummaries).Remove(item);
        }

        public int Count => ((IList<SimulatedDialogPathSummary>) allPathSummaries).Count;
        public bool IsReadOnly => ((IList<SimulatedDialogPathSummary>) allPathSummaries).IsReadOnly;

        public IEnumerator<SimulatedDialogPathSummary> GetEnumerator()
        {
            return ((IEnumerable<SimulatedDialogPathSummary>) allPathSummaries).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<SimulatedDialogPathSummary>) allPathSummaries).GetEnumerator();
        }

        /// <summary>
        /// Unlike Add, neither this setter nor Insert checks for a duplicate path.
        /// </summary>
        public SimulatedDialogPathSummary this[int index]
        {
            get => ((IList<SimulatedDialogPathSummary>) allPathSummaries)[index];
            set => ((IList<SimulatedDialogPathSummary>) allPathSummaries)[index] = value;
        }
    }
}

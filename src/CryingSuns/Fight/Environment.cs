/*
 * Drops timed incoming dangers on random cells of the battlefield's hex grid, following an
 * EnvironmentDefinition looked up from the environment type. A repeating timer calls Act, which
 * picks a random number of centre cells and expands each through the definition's danger gabarit
 * into a cluster of IncomingDanger objects. Each cluster shares one duration and is parented to
 * the danger on its centre cell, after which the timer restarts with a fresh random duration.
 * Per-team counters of time since a battleship part was targeted keep cells holding battleship
 * parts invalid until a minimum gap has passed. Update drives the timer, the danger list and those
 * counters, and the first Update runs a random number of initial Act calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using System.Collections.Generic;
using System;

namespace CryingSuns.Fight
{
    public class Environment : IRemovableUpdatable
    {
        //
        // --- Public properties -------------------------------------------------------
        //
        public event UnityAction<IncomingDanger, IncomingDangerViz> OnIncomingDangerCreated;

        public EnvironmentDefinition EnvironmentDefinition
        {
            get
            {
                // Resolved once on first access, with this environment's own randomizer choosing
                // among the definitions that match the type filter; the constructor already
                // triggers it through ResetTimerDuration.
                if (environmentDefinition == null)
                {
                    string filter = EnvironmentTypeToDefFilter(type);
                    environmentDefinition = GameConfig.GetDefinitionFromFilter<EnvironmentDefinition>(DatabaseType.Environments, filter, randomizer);
                    Assert.IsNotNull(environmentDefinition, "Unable to find Environment from filter: " + filter);
                }
                return environmentDefinition;
            }
        }
        //
        // --- Private properties -------------------------------------------------------
        //
        private EnvironmentType type = EnvironmentType.None;
        /// <summary>
        /// Child of the battlefield's randomizer, so constructing an Environment needs
        /// Battlefield.Instance.
        /// </summary>
        private Tools.SeededRandomizer randomizer;
        private Tools.Timer timer;
        /// <summary>
        /// Holds every danger this environment created; Update advances them each frame and
        /// CleanUponRemoval clears the list.
        /// </summary>
        private UpdatableList incomingDangers = new UpdatableList();
        private bool initialized = false;
        /// <summary>
        /// Start at 100 seconds, so early hits on battleship parts are not held back unless
        /// MinTimeBetweenBsHit is 100 or more.
        /// </summary>
        private float timeSinceHitBsEnemy = 100f;
        private float timeSinceHitBsPlayer = 100f;

        private EnvironmentDefinition environmentDefinition = null;

        //
        // --- Constructors -------------------------------------------------------
        //
        public Environment(EnvironmentType _type)
        {
            type = _type;
            randomizer = Battlefield.Instance.randomizer.CreateChild();

            // The first timer duration is drawn before Act is hooked up; each later duration is
            // drawn at the end of Act.
            ResetTimerDuration();
            timer.OnTimerLoopElapsed += Act;
        }

        //
        // --- Public methods -------------------------------------------------------
        //
        /// <summary>
        /// Retrieve the filter used following the type, ex: for the debris environment, it is: type=debris
        /// </summary>
        /// <param name="_type">Type to be converted in filter</param>
        /// <returns></returns>
        public static string EnvironmentTypeToDefFilter(EnvironmentType _type)
        {
            return "type=" + _type;
        }
        /// <summary>
        /// This method is responsible for creating the incoming dangers from the environment.
        /// </summary>
        public void Act()
        {
            int amountOfDanger = randomizer.Range(EnvironmentDefinition.AmountDangerByActionMin, EnvironmentDefinition.AmountDangerByActionMax);
            for (int i = 0; i < amountOfDanger; i++)
            {
                HexCell cell = randomizer.PickFrom(Battlefield.Instance.HexGrid.Cells);
                int trys = 0;
                // Gives up after 100 retries and continues with the last pick; the per-coordinate
                // check below still stops a new danger on an invalid cell.
                while (!IsCellValid(cell) && trys < 100)
                {
                    trys++;
                    // pick again
                    cell = randomizer.PickFrom(Battlefield.Instance.HexGrid.Cells);
                }
                // use the environment danger gabarit to fill coordinates
                List<Coords> coords = Tools.PoolList<Coords>.Reserve();
                List<HexCell> ApplyedCells = Tools.PoolList<HexCell>.Reserve();

                EnvironmentDefinition.DangerGabarit.FillWithCoordsFrom(cell.Coords.x, cell.Coords.y, coords);

                IncomingDanger rootDanger = null;
                // An empty gabarit turns the cluster into a single danger on the picked cell.
                if (EnvironmentDefinition.DangerGabarit.Empty)
                    coords.Add(cell.Coords);
                // One duration is drawn per cluster, so all of its cells resolve together.
                float dangerDuration = randomizer.Range(EnvironmentDefinition.IncomingDangerTimerMin, EnvironmentDefinition.IncomingDangerTimerMax);
                foreach (Coords coord in coords)
                {
                    HexCell danCell = Battlefield.Instance.HexGrid.GetCellAt(coord);
                    if (IsCellValid(danCell))
                    {
                        ApplyedCells.Add(danCell);
                        IncomingDanger newDanger = new IncomingDanger(danCell, EnvironmentDefinition.HcoSpawnedData, EnvironmentDefinition.ImpactDangerPrefab);
                        newDanger.Init(dangerDuration);
                        danCell.IncomingDanger = newDanger;
                        // If the picked cell failed validation, rootDanger stays null and
                        // SetParent below ignores null, so the cluster's dangers stay unparented.
                        if (danCell == cell)
                            rootDanger = newDanger;

                        incomingDangers.Add(danCell.IncomingDanger);
                        if (OnIncomingDangerCreated != null)
                            OnIncomingDangerCreated(danCell.IncomingDanger, EnvironmentDefinition.IncomingDangerPrefab);
                    }
                }
                // Starts the hit counter of a team whose battleship part sits on the picked centre
                // cell; gabarit neighbours are not counted.
                SelectedCell(cell);
                foreach (HexCell applyedCell in ApplyedCells)
                    applyedCell.IncomingDanger.SetParent(rootDanger);
                Tools.PoolList<Coords>.Free(coords);
                Tools.PoolList<HexCell>.Free(ApplyedCells);
            }
            ResetTimerDuration();
        }

        public void SelectedCell(HexCell _cell)
        {
            // Only the first battleship part found resets a counter, so a cell holding parts of
            // both teams marks just one team.
            if (_cell.HasBattleshipPart(PlayerStatus.Team.all))
            {
                foreach (var hco in _cell)
                {
                    if (hco is HcoBattleshipPart)
                    {
                        if (hco.Team == PlayerStatus.Team.player)
                        {
                            timeSinceHitBsPlayer = 0;
                            return;
                        }
                        else if (hco.Team == PlayerStatus.Team.enemy)
                        {
                            timeSinceHitBsEnemy = 0;
                            return;
                        }
                    }
                }
            }
        }

        public bool IsCellValid(HexCell _cell)
        {
            bool valid = true;
            valid = _cell != null;
            if (valid)
            {
                valid = _cell.IncomingDanger == null;
            }

            if (valid)
            {
                // A negative MinTimeBetweenBsHit rules out every cell with a battleship part.
                // Otherwise such a cell becomes valid once its team's counter exceeds the gap:
                // with a gap of 5, a player part is valid again more than 5 seconds after the last
                // hit.
                bool checkTimer = EnvironmentDefinition.MinTimeBetweenBsHit >= 0;

                if (_cell.HasBattleshipPart(PlayerStatus.Team.all))
                {
                    if (checkTimer)
                    {
                        foreach (var hco in _cell)
                        {
                            if (hco is HcoBattleshipPart)
                            {
                                if (hco.Team == PlayerStatus.Team.player)
                                    valid = timeSinceHitBsPlayer > EnvironmentDefinition.MinTimeBetweenBsHit;
                                else if (hco.Team == PlayerStatus.Team.enemy)
                                    valid = timeSinceHitBsEnemy > EnvironmentDefinition.MinTimeBetweenBsHit;
                            }
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                }
            }
            return valid;
        }

        public void ResetTimerDuration()
        {
            EnvironmentDefinition effect = EnvironmentDefinition;
            float dur = randomizer.Range(effect.ActionTimerMin, effect.ActionTimerMax);
            timer.Start(dur);
        }

        /// <summary>
        /// Never asks to be removed, so it stays in its owning list until that list drops it.
        /// </summary>
        public bool ShouldBeRemoved => false;

        public event UnityAction<IRemovableUpdatable> OnRemove;

        public void Update(float _time)
        {
            // The initial actions run on the first Update rather than in the constructor.
            if (!initialized)
                Initialize();
            timer.Update(_time);
            incomingDangers.Update(_time);
            timeSinceHitBsEnemy += _time;
            timeSinceHitBsPlayer += _time;
        }

        /// <summary>
        /// Initialize the list with an initial number of entries
        /// </summary>
        public void Initialize()
        {
            initialized = true;
            // Each initial Act also restarts the timer, so the timer's duration is the one drawn
            // by the last of them.
            int amountInitialAction = randomizer.Range(EnvironmentDefinition.InitialActionsMin, EnvironmentDefinition.InitialActionsMax);
            for (int i = 0; i < amountInitialAction; i++)
                Act();
        }

        public void CleanUponRemoval()
        {
            incomingDangers.Clear();
        }
    }
}

/*
 * Drives a boss power on a two-timer cycle: the main timer elapses, the definition's apply
 * function runs and OnSuperPowerApplied fires, then the main timer pauses while the warn timer
 * runs for WarnDuration, after which the warn timer pauses and the main timer restarts. Update
 * must be called with the frame delta for either timer and the registered dangers to advance.
 * AddDanger marks a grid cell with an IncomingDanger that this object keeps updating; the apply
 * functions use it to schedule delayed effects.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;


namespace CryingSuns.Fight
{
    public class BossSuperPower: Hoverable, IUpdatable, ITeamed
    {
        public UnityAction OnSuperPowerApplied;

        Timer timer;
        public Timer Timer { get => timer; }
        Timer warnTimer;

        BossSuperPowerDefinition definition;
        public BossSuperPowerDefinition Definition { get => definition; }
        public Team Team { get => Team.enemy; }

        /// <summary>
        /// Dangers created by AddDanger; they are advanced only through this object's Update.
        /// </summary>
        protected UpdatableList incomingDangers = new UpdatableList();

        /// <summary>
        /// The warn timer is started and then paused at once, so only the main countdown runs at
        /// first.
        /// </summary>
        public BossSuperPower(BossSuperPowerDefinition _definition, BattleshipStateForFight _bossBattleship) : base()
        {
            definition = _definition;
            timer.OnTimerLoopElapsed += ApplySuperPower;
            timer.Start(definition.TimerDuration, -1);

            warnTimer.OnTimerLoopElapsed += WarnEnded;
            warnTimer.Start(definition.WarnDuration, -1);
            warnTimer.Pause();
        }

        public void Update(float _deltaTime)
        {
            timer.Update(_deltaTime);
            warnTimer.Update(_deltaTime);
            incomingDangers.Update(_deltaTime);
        }

        /// <summary>
        /// Pausing the main timer and restarting the warn timer starts the warn phase; WarnEnded
        /// switches them back.
        /// </summary>
        public void ApplySuperPower()
        {
            definition.GetApplyFunction().Invoke(this);
            OnSuperPowerApplied?.Invoke();
            timer.Pause();
            warnTimer.Restart();
        }

        void WarnEnded()
        {
            warnTimer.Pause();
            timer.Restart();
        }

        /// <summary>
        /// Setting cell.IncomingDanger marks the cell as taken, which the KB missile power checks
        /// before placing another danger there.
        /// </summary>
        public void AddDanger(Coords _coord, float _duration, UnityAction<HexCell> _action)
        {
            HexCell cell = Battlefield.Instance.HexGrid.GetCellAt(_coord);
            IncomingDanger danger = new IncomingDanger(cell, _action);
            danger.Init(_duration);
            incomingDangers.Add(danger);
            cell.IncomingDanger = danger;
        }

        public void AddDanger(Coords _coord, float _duration, HcoSpawnedData _data, IncomingDangerViz _prefab)
        {
            HexCell cell = Battlefield.Instance.HexGrid.GetCellAt(_coord);
            IncomingDanger danger = new IncomingDanger(cell, _data, null);
            danger.Init(_duration);
            incomingDangers.Add(danger);
            cell.IncomingDanger = danger;
            // Unlike the overload above, this one passes spawn data instead of an action and asks
            // the battlefield UI to build a view from the prefab.
            BattlefieldUI.Instance.OnIncomingDangerCreatedCb(danger, _prefab);
        }
    }
}

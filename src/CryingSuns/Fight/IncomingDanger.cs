using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    // Hierarchical incoming danger gabarit
    public class IncomingDanger : IRemovableUpdatable, IUpdatable, IDamageSource, IHcoSpawnedSource
    {
        //
        // --- Public properties -------------------------------------------------------
        //
        /// <summary>
        /// Called when the Damage on one or more cells will be applied
        /// </summary>
        public event UnityAction<IncomingDanger> OnDangerApplied;

        // exposed members
        /// <summary>
        /// Return this incomingdanger represented Cell
        /// </summary>
        public HexCell Cell { get { return cell; } }
        /// <summary>
        /// Return the parent danger. This danger will act as a parent if this danger get parent of other danger
        /// </summary>
        public IncomingDanger ParentDanger { get { return parentDanger; } }
        /// <summary>
        /// Return true if this danger has no parent
        /// </summary>
        public bool IsRootDanger { get { return parentDanger == this || parentDanger == null; } }
        /// <summary>
        /// Return the full duration for this danger
        /// </summary>
        public float TotalLifeSpan { get => timer.Duration; }
        public float TimeLeft { get => timer.TimeLeft; }
        public bool HasReachedEnd { get => timer.HasReachedEnd; }
        /// <summary>
        /// Can this danger pierce the armor of a hexcellobject
        /// </summary>
        bool IDamageSource.IsAbleToPierceArmor => true;

        /// <summary>
        /// Does this damage ignore the field
        /// </summary>
        bool IDamageSource.NoFieldDamage => false;

        /// <summary>
        /// Can this danger damage shields
        /// </summary>
        bool IDamageSource.NoBuffer => false;


        /// <summary>
        /// Not used by danger
        /// </summary>
        float IDamageSource.HeatFactor => 1f;

        public GameObject ImpactDangerPrefab { get; private set; }
        //
        // --- Private Variables -------------------------------------------------------
        //
        /// <summary>
        /// The cell represented by this danger
        /// </summary>
        protected HexCell cell;
        protected IncomingDanger parentDanger = null;
        public List<IncomingDanger> childrenDangers = new List<IncomingDanger>();
        private Tools.Timer timer;
        private HcoSpawnedData hcoSpawnedData;
        private UnityAction<HexCell> action = null;
        /// <summary>
        /// Initialize the danger with the DataDangerCell or a danger reference (for instantiated cell danger)
        /// </summary>
        public IncomingDanger(HexCell _dangerCell, HcoSpawnedData _hcoSpawnedData, GameObject _impactDangerPrefab)
        {
            cell = _dangerCell;
            timer.OnTimerLoopElapsed += OnTimerElapsedCb;
            hcoSpawnedData = _hcoSpawnedData;
            ImpactDangerPrefab = _impactDangerPrefab;
        }

        public IncomingDanger(HexCell _dangerCell, UnityAction<HexCell> _action)
        {
            cell = _dangerCell;
            timer.OnTimerLoopElapsed += OnTimerElapsedCb;
            action = _action;
        }

        /// <summary>
        /// Set the parent this incomingdanger, if itself is not null or not itself and the _parentDanger
        /// does not already contains this incomingDanger among its children.
        /// </summary>
        public void SetParent(IncomingDanger _parentDanger)
        {
            // Passing null or this danger itself is ignored, so a danger never becomes its own
            // child.
            if (_parentDanger != this && _parentDanger != null)
            {
                _parentDanger.childrenDangers.Add(this);
                parentDanger = _parentDanger;
            }
        }

        public void Init(float _duration)
        {
            // Runs for one loop of _duration. The elapsed callback therefore applies the danger
            // once, and the danger is removed when the timer reaches its end.
            timer.Start(_duration, 1);
        }

        private void OnTimerElapsedCb()
        {
            // The danger is applied before OnDangerApplied fires, so listeners already see the
            // spawned object or the completed action.
            ApplyDanger();
            if (OnDangerApplied != null)
                OnDangerApplied(this);
        }

        //
        // --- Protected methods -------------------------------------------------------
        //
        /// <summary>
        /// Apply this damage currently to the appropriate cells
        /// </summary>
        protected void ApplyDanger()
        {
            // Nothing is spawned without a Battlefield instance, or when the spawn data has
            // nothing to spawn.
            if (hcoSpawnedData.HasSomethingToSpawn() && Battlefield.HasInstance)
            {
                HcoSpawned spawned = new HcoSpawned(hcoSpawnedData, this);
                spawned.SetPosition(Cell);
                if (Battlefield.HasInstance) Battlefield.Instance.HcoCreated(spawned);
            }
            // Only dangers built with the action constructor have an action to run. The other
            // constructor leaves it null.
            if (action != null)
                action(Cell);
        }

        bool IRemovableUpdatable.ShouldBeRemoved => timer.HasReachedEnd;

        public event UnityAction<IRemovableUpdatable> OnRemove;

        void IRemovableUpdatable.CleanUponRemoval()
        {
            // Clears the cell's reference first so the cell no longer points to a removed danger,
            // and only then notifies OnRemove listeners.
            cell.IncomingDanger = null;
            if (OnRemove != null)
                OnRemove(this);
        }

        void IUpdatable.Update(float _deltaTime)
        {
            timer.Update(_deltaTime);
        }
    }
}

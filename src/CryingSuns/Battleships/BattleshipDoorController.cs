/*
 * Opens a battleship's doors through an Animator bool while any watched dock is deploying or
 * undeploying, and closes them once none is. Init subscribes to each dock's state event, and Reset
 * detaches the earlier set first and again on destroy. Every event rescans all docks rather than
 * trusting the one that changed. The last command is remembered so that SetDoorsAsOpen and
 * SetDoorsAsClosed can replay an order that arrived while an animation was running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CryingSuns.Fight;

namespace CryingSuns.Battleships {
[RequireComponent(typeof(Animator))]
public class BattleshipDoorController : MonoBehaviour {
    private const string OPENING_DOORS_ANIM_NAME = "OpeningDoors";
    private const string CLOSING_DOORS_ANIM_NAME = "ClosingDoors";
    private const string DOORS_PARAMETER_NAME = "DoorsAreOpened";

    private Animator animator;
    /// <summary>
    /// Last order given to the Animator. It is cleared to None once the doors report the state it
    /// asked for.
    /// </summary>
    private CommandType lastReceivedCommand;
    protected IEnumerable<Dock> docks;

    private Animator Animator {
        get {
            if(animator == null) {
                animator = GetComponent<Animator>();
            }
            return animator;
        }
    }

    public virtual void Init(IEnumerable<Dock> _docks) {
        // Detaches from the docks of any earlier Init so that repeated calls don't stack handlers.
        Reset();

        docks = _docks;
        foreach(Dock dock in docks) {
            dock.OnStateChanged += OnStateChangedCb;
        }
    }

    public void Reset() {
        if(docks != null) {
            foreach (Dock dock in docks) {
                if(dock != null) {
                    dock.OnStateChanged -= OnStateChangedCb;
                }
            }
        }
    }

    private void OnDestroy() {
        Reset();
    }

    protected virtual void OnStateChangedCb(ModelState<DockState> _model, DockState _fromState, DockState _toState) {
        bool anyDockMoving = false;

        foreach (Dock dock in docks) {
            if(dock.State == DockState.deploying || dock.State == DockState.undeploying) {
                anyDockMoving = true;
                break;
            }
        }

        if(anyDockMoving) {
            StartOpeningDoors();
        }
        else {
            StartClosingDoors();
        }
    }


    #region ANIMATOR
    public void StartOpeningDoors() {
        Animator.SetBool(DOORS_PARAMETER_NAME, true);
        lastReceivedCommand = CommandType.Open;
    }

    public void StartClosingDoors() {
        Animator.SetBool(DOORS_PARAMETER_NAME, false);
        lastReceivedCommand = CommandType.Close;
    }

    public void SetDoorsAsOpen() {
        // If a close order is recorded when the doors report open, the bool is set to false again
        // and the order is kept. For example, Open then Close during the opening leaves Close
        // recorded, so the doors go on to close.
        if(lastReceivedCommand == CommandType.Close)
        {
            StartClosingDoors();
        }
        else
        {
            lastReceivedCommand = CommandType.None;
        }
    }

    public void SetDoorsAsClosed() {
        // This mirrors SetDoorsAsOpen: a pending open order is re-sent, and otherwise the record
        // is cleared.
        if(lastReceivedCommand == CommandType.Open)
        {
            StartOpeningDoors();
        }
        else
        {
            lastReceivedCommand = CommandType.None;
        }
    }
    #endregion
}
}

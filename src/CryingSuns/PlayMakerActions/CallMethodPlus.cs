/*
 * Makes the inherited method call happen either when the state is entered or, with uponExiting
 * set, when it is exited. Per-frame calls still go through the base update, and only when
 * everyFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace CryingSuns.PlayMakerActions
{
    [ActionCategory((ActionCategory)11)]
    [Tooltip("Call a method in a behaviour, add ability to trigger the method upon exit.")]
    public class CallMethodPlus : HutongGames.PlayMaker.Actions.CallMethod
    {
        public bool uponExiting;

        public override void Reset()
        {
            uponExiting = false;
            base.Reset();
        }

        public override void OnEnter()
        {
            if (!uponExiting)
            {
                base.OnEnter();
            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            if (everyFrame)
            {
                base.OnUpdate();
            }
        }

        /// <summary>
        /// With uponExiting set, OnEnter finished without calling anything, so the call is made
        /// here by reusing the inherited entry logic.
        /// </summary>
        public override void OnExit()
        {
            if (uponExiting)
            {
                base.OnEnter();
            }
        }
    }
}

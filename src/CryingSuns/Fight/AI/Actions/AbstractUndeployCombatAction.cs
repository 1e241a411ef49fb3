/*
 * Undeploys a single deployed dock from a set that subclasses provide. The action is applicable
 * only when at least one dock in that set is deployed, and Apply acts on the first deployed dock
 * it finds.
 */
using System.Collections.Generic;

namespace CryingSuns.Fight.AI.Actions
{
    public abstract class AbstractUndeployCombatAction : AbstractCombatAction
    {
        /// <summary>
        /// Subclasses supply the docks to consider; the order decides which deployed dock gets
        /// undeployed.
        /// </summary>
        protected abstract IEnumerable<Dock> Docks { get; }
        
        /// <summary>
        /// Only the first deployed dock is tried, and the result is that single attempt. If
        /// TryUndeploy fails, later deployed docks are not tried, and with no deployed dock the
        /// result is false.
        /// </summary>
        protected override bool Apply(IFleetMember _member)
        {
            bool _applied = false;
            
            foreach (Dock dock in Docks)
            {
                if (dock.State == DockState.deployed)
                {
                    _applied = AIController.TryUndeploy(dock);
                    break;
                }
            }
            
            return _applied;
        }

        /// <summary>
        /// Starts from NoSuitableTarget and becomes Applicable as soon as any deployed dock is
        /// found; failures from the base class pass through unchanged.
        /// </summary>
        public override ApplicabilityResult ComputeApplicability(IFleetMember _member)
        {
            ApplicabilityResult res = base.ComputeApplicability(_member);

            if (res == ApplicabilityResult.Applicable)
            {
                res = ApplicabilityResult.NoSuitableTarget;
                foreach (Dock dock in Docks)
                {
                    if (dock.State == DockState.deployed)
                    {
                        res = ApplicabilityResult.Applicable;
                        break;
                    }
                }
            }

            return res;
        }
    }
}

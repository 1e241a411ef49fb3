/*
 * Steady states and in-transition states are interleaved, so the integer order is not a
 * progression.
 */
namespace CryingSuns.Fight
{
    public enum DockState
    {
        undeployed,
        undeploying,
        deployed,
        deploying,
        unusable,
    }
}

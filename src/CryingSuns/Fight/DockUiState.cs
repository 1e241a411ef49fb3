namespace CryingSuns.Fight
{
    /// <summary>
    /// The states of a dock UI's state machine.
    /// </summary>
    public enum DockUiState
    {
        /// <summary>
        /// Starting state; members are listed in deploy-then-undeploy order.
        /// </summary>
        Initialization,
        LookingAtCandidates,
        Deploying,
        Deployed,
        UnDeploying,
        UnDeployed
    }
}

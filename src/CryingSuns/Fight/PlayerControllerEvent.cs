/*
 * Declares the controller's events and states as separate enums whose integer values are
 * unrelated.
 */
namespace CryingSuns.Fight
{
    public enum PlayerControllerEvent
    {
        squadronSelected,
        userCanMoveSquadron,
        userCannotMoveSquadron,
        squadronDestinationSelected,
        squadronUnselected,

        weaponSelected,
        weaponTargetSelected,
        weaponTargetSelectionCanceled,
        
        outOfFight,
        fightStarted,
    }

    public enum PlayerControllerState
    {
        Idle,

        SquadronSelected,
        SquadronDestinationSelecting,
        SquadronDestinationAcknowledged,

        WeaponTargetSelecting,
        WeaponTargetAcknowledged,

        OutOfFight,

        /// <summary>
        /// Windowing is the last state, value 8, and has no matching member in
        /// PlayerControllerEvent.
        /// </summary>
        Windowing
    }
}

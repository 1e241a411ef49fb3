/*
 * Binds the RepairDrones type to a battleship state and overrides none of the base behaviour.
 */
namespace CryingSuns
{
	namespace PlayerStatus
	{
		/// <summary>
		/// Repair drones AuxiliarySystem.
		/// </summary>
		public class AuxSysRepairDrones : AuxiliarySystem
		{
			public AuxSysRepairDrones(BattleshipState _state) : base(AuxiliarySystemType.RepairDrones, _state)
			{
			}
		}
	}
}

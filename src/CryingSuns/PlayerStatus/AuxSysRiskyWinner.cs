/*
 * Binds the RiskyWinner type to a battleship state, adding no behaviour.
 */
namespace CryingSuns
{
	namespace PlayerStatus
	{
		public class AuxSysRiskyWinner : AuxiliarySystem
		{
			public AuxSysRiskyWinner(BattleshipState _state) : base(AuxiliarySystemType.RiskyWinner, _state) {}
		}
	}
}

/*
 * Binds the ScrapRecovery type to a battleship state, adding no behaviour.
 */
namespace CryingSuns
{
	namespace PlayerStatus
	{
		public class AuxSysScrapRecovery : AuxiliarySystem
		{
			public AuxSysScrapRecovery(BattleshipState _state) : base(AuxiliarySystemType.ScrapRecovery, _state) { }
		}
	}
}

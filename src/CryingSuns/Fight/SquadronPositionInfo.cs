/*
 * Immutable record of how a squadron movement ended. It also holds the enemy cell object involved,
 * which defaults to null.
 */
using UnityEngine;

namespace CryingSuns.Fight{
	public struct SquadronPositionInfo{
		public MovementEndType EndType{
			get;
			private set;
		}
		public HexCellObject Enemy{
			get;
			private set;
		}

		public SquadronPositionInfo(MovementEndType _endType,HexCellObject _enemy = null){
			EndType = _endType;
			Enemy = _enemy;
		}
	}
}

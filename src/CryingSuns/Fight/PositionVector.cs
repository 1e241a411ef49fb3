/*
 * Wraps a plain Vector3 as an IWithPosition value, for calls that need a position but have no
 * object.
 */
using UnityEngine;

namespace CryingSuns.Fight{
	public struct PositionVector : IWithPosition{
		public Vector3 Position{
			get;
			private set;
		}

		public PositionVector(Vector3 _position){
			Position = _position;
		}

		public PositionVector(float _x = 0.0f, float _y = 0.0f, float _z = 0.0f){
			Position = new Vector3(_x, _y, _z);
		}
	}
}

using UnityEngine;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Vectors are structs, so every method returns a new value and leaves the input unchanged.
	/// </summary>
	public static class VectorExtensions
	{
		/// <summary>
		/// Return a Vector2 with value replaced in Y
		/// </summary>
		public static Vector2 EWithY(this Vector2 _vector, float _value)
		{
			return new Vector2(_vector.x, _value);
		}

		/// <summary>
		/// Return a Vector2 with value replaced in X
		/// </summary>
		public static Vector2 EWithX(this Vector2 _vector, float _value)
		{
			return new Vector2(_value, _vector.y);
		}

		/// <summary>
		/// Return a Vector2 with value added to Y
		/// </summary>
		public static Vector2 EAddY(this Vector2 _vector, float _value)
		{
			return new Vector2(_vector.x, _vector.y + _value);
		}

		/// <summary>
		/// Return a Vector2 with value added to X
		/// </summary>
		public static Vector2 EAddX(this Vector2 _vector, float _value)
		{
			return new Vector2(_vector.x + _value, _vector.y);
		}

		public static Vector3 EWithX(this Vector3 _vector, float _value)
		{
			return new Vector3(_value, _vector.y, _vector.z);
		}

		public static Vector3 EWithY(this Vector3 _vector, float _value)
		{
			return new Vector3(_vector.x, _value, _vector.z);
		}

		public static Vector3 EWithZ(this Vector3 _vector, float _value)
		{
			return new Vector3(_vector.x, _vector.y, _value);
		}

		/// <summary>
		/// The comparison is strict per component: a difference exactly equal to epsilon counts as
		/// unequal, and an epsilon of 0 always returns false. (0,0,0) against (0.05,0,0) with
		/// epsilon 0.1 is equal.
		/// </summary>
		public static bool EEqualsWithEpsilon(this Vector3 _vector, Vector3 _vectorB, float _epsilon)
		{
			bool equalX = Mathf.Abs(_vector.x - _vectorB.x) < _epsilon;
			bool equalY = Mathf.Abs(_vector.y - _vectorB.y) < _epsilon;
			bool equalZ = Mathf.Abs(_vector.z - _vectorB.z) < _epsilon;
			return (equalX && equalY && equalZ);
		}
	}
}

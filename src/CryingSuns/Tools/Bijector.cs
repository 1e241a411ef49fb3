using UnityEngine;

namespace CryingSuns.Tools
{
	public static class Bijector
	{
		/// <summary>
		/// y = f(x), bound to [0, 1] by x, _mainValue being y when x in [0,1] equals a
		/// </summary>
		/// <param name="x">Independant variable in [0,1]</param>
		/// <param name="_mainValue">Dependant variable in [0,1]</param>
		/// <param name="_mainValueWeight">Roundness of the main curve strength. Higher the harder to get away from _mainValue. 0 -> strait line, 1 -> x^2 fct </param>
		/// <param name="a">One of the fct arguments</param>
		public static float DoubleOddPolynomialSeat(float x, float _mainValue = 0.5f, int _mainValueWeight = 1, float a = 0.5f)
		{
			float boundTolerance = 0.00001f;
			float lowBound = 0 + boundTolerance;
			float hightBound = 1 - boundTolerance;

			float minY = 0;
			float maxY = 1;
			// a is kept strictly inside (0, 1) so that x / a and (x - a) / (1 - a) never divide by
			// zero. _mainValue may reach 0 or 1 exactly. x itself is not clamped.
			a = Mathf.Min(hightBound, Mathf.Max(lowBound, a));
			_mainValue = Mathf.Min(maxY, Mathf.Max(minY, _mainValue));

			// The power is always odd (weight 1 gives 3), so f(0) = 0, f(a) = _mainValue and f(1)
			// = 1. With x = 0.25, a = 0.5 and _mainValue = 0.5, the result is 0.5 - 0.5 * 0.5^3 =
			// 0.4375.
			int y_fctPower = 2 * _mainValueWeight + 1;

			float result = 0f;
			if (x <= a) {
				result = _mainValue - _mainValue * Mathf.Pow(1 - x / a, y_fctPower);
			} else {
				result = _mainValue + (1 - _mainValue) * Mathf.Pow((x - a) / (1 - a), y_fctPower);
			}
			
			return result;
		}
	}
}

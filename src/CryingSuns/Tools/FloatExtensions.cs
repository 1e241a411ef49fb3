using System;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Extensions of floats, mostly to display them.
	/// </summary>
	public static class FloatExtensions
	{
		public static float ERound(this float _value, int _digits)
		{
			// AwayFromZero sends midpoints up in size: 2.25 with 1 digit gives 2.3, where the
			// default rounding gives 2.2.
			return (float)Math.Round(_value, _digits, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// The value rounded to _digits decimals, without trailing zeros ("2.5", "3").
		/// </summary>
		public static string ERoundStr(this float _value, int _digits = 1)
		{
			return _value.ERound(_digits).ToString();
		}

		/// <summary>
		/// A factor written as the percentage it adds or takes: 1.4 gives "+40%", 0.7 gives "-30%".
		/// </summary>
		public static string EToAdditionalPercentStr(this float _factor)
		{
			// Rounded, not cast: (1.4f - 1f) * 100f is a little under 40 in float, and a cast
			// would give 39.
			int percent = (int)Math.Round((_factor - 1f) * 100f, MidpointRounding.AwayFromZero);
			return (percent >= 0 ? "+" : "") + percent + "%";
		}
	}
}

using UnityEngine;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Extensions of colours.
	/// </summary>
	public static class ColorExtensions
	{
		/// <summary>
		/// The colour with its alpha set to _alpha.
		/// </summary>
		public static Color EWithAlpha(this Color _color, float _alpha)
		{
			return new Color(_color.r, _color.g, _color.b, _alpha);
		}

		/// <summary>
		/// The colour moved towards black by _amount (0 keeps it, 1 makes it black), with its alpha set to
		/// _alpha (kept when _alpha is negative).
		/// </summary>
		public static Color EDarken(this Color _color, float _amount = 0.5f, float _alpha = -1f)
		{
			// No clamping is applied. Example: r 0.8 with _amount 0.25 gives 0.6.
			float keep = 1f - _amount;
			return new Color(_color.r * keep, _color.g * keep, _color.b * keep, _alpha < 0f ? _color.a : _alpha);
		}

		/// <summary>
		/// The colour moved towards white by _amount (0 keeps it, 1 makes it white), with its alpha set to
		/// _alpha (kept when _alpha is negative).
		/// </summary>
		public static Color ELighten(this Color _color, float _amount = 0.5f, float _alpha = -1f)
		{
			// Example: r 0.2 with _amount 0.5 gives 0.6. _amount is not clamped.
			return new Color(_color.r + (1f - _color.r) * _amount,
							 _color.g + (1f - _color.g) * _amount,
							 _color.b + (1f - _color.b) * _amount,
							 _alpha < 0f ? _color.a : _alpha);
		}
	}
}

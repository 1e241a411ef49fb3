using System;
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter.Labels
{
    /// <summary>
	/// Position of the counter / memory meter on the screen
	/// </summary>
	public enum LabelAnchor : Byte
	{
		/// <summary>
		/// Upper left corner of the screen
		/// </summary>
		UpperLeft,

		/// <summary>
		/// Upper right corner of the screen
		/// </summary>
		UpperRight,

		/// <summary>
		/// Bottom left corner of the screen
		/// </summary>
		LowerLeft,

		/// <summary>
		/// Bottom right corner of the screen
		/// </summary>
		LowerRight,

		/// <summary>
		/// Upper center of the screen
		/// </summary>
		UpperCenter,

		/// <summary>
		/// Lower center of the screen
		/// </summary>
		LowerCenter
	}
}

using System;

namespace CodeStage.AdvancedFPSCounter
{
	/// <summary>
	/// Enum to represent level of FPS.<br/>
	/// For low FPS values represented by Critical, for medium — Warning, for high — Normal.
	/// </summary>
	public enum FPSLevel : Byte
	{
		/// <summary>
		/// High FPS value
		/// </summary>
		Normal,

		/// <summary>
		/// Medium FPS value
		/// </summary>
		Warning,

		/// <summary>
		/// Low FPS value
		/// </summary>
		Critical
	}
}

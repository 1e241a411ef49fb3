using System;

namespace CodeStage.AdvancedFPSCounter
{
	/// <summary>
	/// The specific work mode of the AFPSCounter.
	/// </summary>
	public enum OperationMode : Byte
	{
		/// <summary>
		/// Values are 0, 1 and 2 in declaration order, so reordering renumbers them.
		/// </summary>
		Disabled,

		Background,

		Normal
	}
}

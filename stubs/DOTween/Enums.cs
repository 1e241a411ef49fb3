// Stand-in for DOTween's option enums (LoopType, RotateMode, ScrambleMode), written from this project's calls.
namespace DG.Tweening
{
	/// <summary>How a looping tween starts its next loop.</summary>
	public enum LoopType
	{
		/// <summary>Each loop starts again from the start value.</summary>
		Restart,
		/// <summary>Every other loop runs backwards.</summary>
		Yoyo,
	}

	/// <summary>How a rotation tween reaches its end value.</summary>
	public enum RotateMode
	{
		/// <summary>The shortest way to the given rotation.</summary>
		Fast,
		/// <summary>Adds the given euler angles around the transform's local axes (full turns included).</summary>
		LocalAxisAdd,
	}

	/// <summary>Which characters a string tween shows in place of the letters not yet revealed.</summary>
	public enum ScrambleMode
	{
		None,
		All,
	}
}

/*
 * Gathers the enums used by dialogs, plus an interface exposing an element's raw and formatted
 * text.
 */
namespace CryingSuns.Dialogs
{
	public enum DialogChoiceConditionType
	{
		/// <summary>
		/// Values are explicit and not in listed order: Skill is 1 and Upgrade is 2. Code that
		/// stores these as integers depends on these numbers, not on the order they are written in.
		/// </summary>
		Resources = 0,
		Upgrade = 2,
		Skill = 1,
		Unit = 3,
		Seen = 4
	}

	public enum DialogChoiceEntryType
	{
		Neutral,
		Positive,
		Lore,
		Risky,
		Back,
		Exit
	}

	public enum DialogTriggerProcessingPhase
	{
		Pre,
		Post
	}

	public enum DialogTriggerType
	{
		Waiting,
		None,
		GoToBookmark,
		WinFail,
		Outcome,
		Custom,
		Fight,
		Seen,
		Dialog
	}

	public enum DialogViewInditacorType
	{
		MouseClick,
		RotatingIcon
	}

	/// <summary>
	/// Vertical anchor values in order: Bottom 0, Middle 1, Top 2.
	/// </summary>
	public enum DialogViewVerticalAnchorReferencial { Bottom, Middle, Top }

	public enum DialogWaitingType
	{
		None,
		UserAcknowledgement,

		DeferredAction,
	}

	public enum Direction
	{
		right,
		left,
		top,
		bottom,
		center
	}

	/// <summary>
	/// Three outcomes of trigger handling, valued 0 to 2.
	/// </summary>
	public enum HandleTriggerConclusion
	{
		WaittingForTriggerCallback,
		NotWaittingForTriggerCallback,
		EndedWithGoToTrigger
	}

	public interface IDialogElement
	{
		string RawText { get; }
		string FormattedText { get; }
	}

	/// <summary>
	/// Normal is 0, so an unset override reads Normal.
	/// </summary>
	public enum RiskyDialogOverride
	{
		Normal,
		AlwaysWin,
		AlwaysFail
	}
}

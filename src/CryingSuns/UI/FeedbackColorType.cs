/*
 * Feedback colour choice: Auto, or an explicit positive, neutral or negative.
 */
namespace CryingSuns.UI
{
	public enum FeedbackColorType
	{
		Auto,
		Positive,
		Neutral,
		Negative
	}
}

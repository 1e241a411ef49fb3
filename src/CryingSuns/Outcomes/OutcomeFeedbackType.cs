/*
 * Feedback tones, from Positive at 0 to None at 3.
 */
namespace CryingSuns.Outcomes
{
	public enum OutcomeFeedbackType
	{
		Positive,
		Negative,
		Warning,
		None
	}
}

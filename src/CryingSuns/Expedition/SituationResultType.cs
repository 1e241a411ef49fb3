/*
 * Neutral is 0 and the default, followed by Failure and Success.
 */
namespace CryingSuns.Expedition
{
    public enum SituationResultType
    {
        Neutral,
        Failure,
        Success
    }
}

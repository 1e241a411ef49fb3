/*
 * Lists the kinds of failure a serialization error can report.
 */
namespace CryingSuns.Serialization
{
    public enum SerializationErrorType
    {
        UnknownErrorType,
        BetaVersionChange,
        IncompatibleLaterVersion,
    }
}

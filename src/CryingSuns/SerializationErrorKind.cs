/*
 * Save and load error kinds; None is 0 and the default.
 */
namespace CryingSuns
{
    public enum SerializationErrorKind
    {
        None,
        SaveSaveStateError,
        SaveRunStateError,
        LoadSaveStateError,
        LoadRunStateError,
        DeleteSaveError
    }
}

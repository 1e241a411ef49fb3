/*
 * Contract for types that expose database keys as a string array.
 */
namespace CryingSuns
{
    public interface IDatabaseKeyProvider
    {
        string[] Keys { get; }
    }
}

/*
 * Anything that exposes a read-only float weight.
 */
namespace CryingSuns.Tools
{
    public interface IWeighted
    {
        float Weight { get; }
    }
}

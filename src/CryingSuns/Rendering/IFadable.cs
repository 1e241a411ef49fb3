/*
 * Contract exposing a read-only Alpha value.
 */
namespace CryingSuns.Rendering
{
	public interface IFadable
    {
        float Alpha { get; }
    }
}

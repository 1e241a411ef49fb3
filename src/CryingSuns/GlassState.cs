/*
 * Five glass states; none is last, at value 4.
 */
namespace CryingSuns
{
    public enum GlassState
    {
        darkeningOrDarkened,
        tintingOrTinted,
        clearingOrCleared,
        broken,
        none
    }
}

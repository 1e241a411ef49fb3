/*
 * Three play modes; Normal is 0 and the default.
 */
namespace CryingSuns
{
    public enum PlayMode
    {
        Normal,
        Demo,
        Beta
    }
}

/*
 * Coarse platform categories: standalone, mobile, consoles and a catch-all Other.
 */
namespace CryingSuns.Tools
{
    public enum PlatformGroup
    {
        Standalone, Mobile, Consoles, Other
    }
}

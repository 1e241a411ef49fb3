/*
 * Three deployable kinds: squadron, weapon and officer, numbered 0 to 2.
 */
namespace CryingSuns.Fight
{
    public enum DeployableType
    {
        squadron,
        weapon,
        officer
    }
}

/*
 * Fight environment kinds; None is 0 and the default.
 */
namespace CryingSuns.Fight
{
    public enum EnvironmentType
    {
        None,
        Meteor,
        ElectorMagneticStorm,
        SpaceInstability
    }
}

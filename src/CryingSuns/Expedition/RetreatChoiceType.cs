/*
 * Three retreat choices; normal is 0 and the default.
 */
namespace CryingSuns.Expedition
{
    public enum RetreatChoiceType
    {
        normal,
        withoutScrap,
        withoutInjured
    }
}

/*
 * Ways a modifier combines with an attribute, with fixed values 0 to 3.
 */
namespace CryingSuns.Tools
{
    public enum AttributeModifierType
    {
        Multiply = 0, Add = 1, Set = 2, AddBySeconds = 3
    }
}

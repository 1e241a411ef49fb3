/*
 * Contract for items whose variant can be set from a string.
 */
namespace CryingSuns.Space
{
    public interface IStellarSystemForegroundItem
    {
        void SetVariantTo(string _variant);
    }
}

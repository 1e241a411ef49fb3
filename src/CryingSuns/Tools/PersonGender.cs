/*
 * Two gender values with fixed numbers: Male is 0 and Female is 1.
 */
namespace CryingSuns.Tools
{
    public enum PersonGender
    {
        Male = 0, Female = 1
    }
}

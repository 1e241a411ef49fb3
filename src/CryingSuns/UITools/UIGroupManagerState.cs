/*
 * States of a UI group: hidden, appearing, shown, disapearing and fading.
 */
namespace CryingSuns.UITools
{
    public enum UIGroupManagerState
    {
        hidden, appearing, shown, disapearing, fading
    }
}

/*
 * Three officer selection states, valued 0 to 2; selectable is the default.
 */
namespace CryingSuns.Customization
{
    public enum OfficerSelectionState
    {
        selectable,
        selected,
        unselectable
    }
}

/*
 * An icon is either Normal (0) or Danger (1).
 */
namespace CryingSuns.UI
{
    public enum IconState
    {
        Normal, Danger
    }
}

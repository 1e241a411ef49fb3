/*
 * Panel info categories: neutral, player, enemy and critical, named in lowercase.
 */
namespace CryingSuns.UI
{
    public enum PanelInfoType
    {
        neutral, player, enemy, critical
    }
}

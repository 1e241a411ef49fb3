/*
 * Three command values; None is 0 and is what an unassigned CommandType holds.
 */
namespace CryingSuns.Battleships
{
    public enum CommandType
    {
        None,
        Open,
        Close,
    }
}

/*
 * Operator kinds for tag filters: And (0) and Or (1).
 */
namespace CryingSuns.Tools
{
    public enum TagFilterOperatorType
    {
        And = 0,
        Or = 1,
    }
}

/*
 * Generic delegate that turns a value of type T into a string.
 */
namespace CryingSuns.Tools
{
    public delegate string ToString<T>( T _t );
}

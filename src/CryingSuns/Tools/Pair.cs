namespace CryingSuns.Tools
{
    /// <summary>
    /// Two values kept together.
    /// </summary>
    public class Pair<A, B>
    {
        /// <summary>
        /// Public fields on a class: every holder of the pair sees changes made through any other.
        /// </summary>
        public A first;
        public B second;

        public Pair(A _first, B _second)
        {
            first = _first;
            second = _second;
        }
    }
}

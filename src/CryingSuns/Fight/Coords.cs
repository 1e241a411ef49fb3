/*
 * Defines an integer grid coordinate with component-wise equality, addition and subtraction, and
 * flattening into a row-major array index.
 */
namespace CryingSuns.Fight
{
    using System;

    [Serializable]
    public struct Coords
    {
        public int x;
        public int y;
        public static Coords zero = new Coords(0, 0);

        public Coords(int _x, int _y)
        {
            this.x = _x;
            this.y = _y;
        }
        /// <summary>
        /// Row-major index, x + y * _xCount: (2,3) with _xCount 5 gives 17. Any negative component
        /// returns -1. An x at or above _xCount is not checked and wraps into the next row.
        /// </summary>
        public int toSingleIndex(int _xCount)
        {
            if (this.x >= 0 && this.y >= 0)
            {
                return x + y * _xCount;
            }
            else
            {
                return -1;
            }
        }

        public static bool operator ==(Coords a, Coords b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Coords a, Coords b)
        {
            return !(a == b);
        }

        /// <summary>
        /// XOR hash. (1,2) and (2,1) both hash to 3, and so does any swapped pair. Equal
        /// coordinates still always share a hash, so dictionary lookups stay correct.
        /// </summary>
        public override int GetHashCode()
        {
            return this.x ^ this.y;
        }

        /// <summary>
        /// Expects obj to be a Coords. The unboxing cast throws for any other type.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = (Coords)obj;
            return this.x == other.x && this.y == other.y;
        }

        public override string ToString()
        {
            return "[" + x + ", " + y + "]";
        }

        public static Coords operator -(Coords _coordA, Coords _coordB)
        {
            return new Coords(_coordA.x - _coordB.x, _coordA.y - _coordB.y);
        }

        public static Coords operator +(Coords _coordA, Coords _coordB)
        {
            return new Coords(_coordA.x + _coordB.x, _coordA.y + _coordB.y);
        }
    }
}

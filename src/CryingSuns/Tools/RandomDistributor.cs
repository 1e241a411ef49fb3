using System;
using System.Collections.Generic;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Spreads a total over a given number of draws, each draw staying between a min and a max, so that the
    /// draws add up to the total (or get as close to it as the bounds allow). Distributors are pooled: Request one, draw,
    /// then Release it (EnsureDistributionEnded also releases it).
    /// </summary>
    public class RandomDistributor
    {
        /// <summary>
        /// Shared by all threads under its lock.
        /// </summary>
        private static readonly Stack<RandomDistributor> pool = new Stack<RandomDistributor>();

        private SeededRandomizer randomizer;
        private int drawsLeft;
        private int drawCount;
        private double totalLeft;
        private double min;
        private double max;

        private RandomDistributor()
        {
        }

        /// <summary>
        /// A distributor of _total over _drawCount draws, each in [_min, _max], from the sequence of _seed
        /// (a negative seed means an unpredictable one).
        /// </summary>
        public static RandomDistributor Request(int _drawCount, double _total, double _min = 0, double _max = 1, int seed = -1)
        {
            Assert.IsTrue(_drawCount >= 0, "A distribution needs a positive draw count: " + _drawCount);
            Assert.IsTrue(_min <= _max, "A distribution needs min <= max: " + _min + " > " + _max);

            RandomDistributor distributor = null;
            lock (pool)
            {
                if (pool.Count > 0)
                {
                    distributor = pool.Pop();
                }
            }
            if (distributor == null)
            {
                distributor = new RandomDistributor();
            }
            // A new randomizer for each request, so a pooled distributor keeps nothing of its last
            // sequence.
            distributor.randomizer = new SeededRandomizer(seed);
            // Clamped in case the assertion above does not stop the call: a negative count gives
            // no draws.
            distributor.drawCount = Math.Max(0, _drawCount);
            distributor.drawsLeft = distributor.drawCount;
            distributor.totalLeft = _total;
            distributor.min = _min;
            // A max under min is raised to min, so every draw is then min.
            distributor.max = Math.Max(_min, _max);
            return distributor;
        }

        public bool IsDistributing()
        {
            return drawsLeft > 0;
        }

        /// <summary>
        /// The next draw, as a float, never under _minValue.
        /// </summary>
        public float Generate(float _minValue = float.MinValue)
        {
            double value = NextDraw(false);
            if (value < _minValue)
            {
                // The raise is taken from what is left, so the later draws shrink to keep the sum
                // aimed at the total.
                totalLeft -= _minValue - value;
                value = _minValue;
            }
            return (float)value;
        }

        /// <summary>
        /// The next draw, as a whole number.
        /// </summary>
        public int GenerateInt()
        {
            // NextDraw(true) already gives a whole number; Round only protects the cast from a
            // value just under it.
            return (int)Math.Round(NextDraw(true));
        }

        /// <summary>
        /// The next draw, true when it is 1 or more (a distribution of hits over slots, with min 0 and max 1).
        /// </summary>
        public bool GenerateBool()
        {
            // With min 0 and max 1, GenerateInt only gives 0 or 1.
            return GenerateInt() > 0;
        }

        /// <summary>
        /// Checks that every draw was made, then releases the distributor.
        /// </summary>
        public void EnsureDistributionEnded()
        {
            Assert.IsTrue(drawsLeft == 0, "The distribution is not ended: " + drawsLeft + " of " + drawCount + " draws left");
            Release();
        }

        /// <summary>
        /// Gives the distributor back to the pool: it must not be used after.
        /// </summary>
        public void Release()
        {
            // With a null randomizer and no draws left, NextDraw returns 0 and changes nothing.
            randomizer = null;
            drawsLeft = 0;
            lock (pool)
            {
                if (!pool.Contains(this))
                {
                    pool.Push(this);
                }
            }
        }

        /// <summary>
        /// A draw around the mean of what is left, in the range that still lets the next draws reach the total.
        /// Whole draws are rounded up or down at random, so that their mean is kept.
        /// </summary>
        private double NextDraw(bool _whole)
        {
            Assert.IsTrue(drawsLeft > 0, "No draw left in the distribution of " + drawCount + " draws");
            // Draws past the end, or after Release, give 0 and leave the total untouched.
            if (drawsLeft <= 0 || randomizer == null)
            {
                return 0;
            }

            // Whole draws need whole bounds: [0.5, 2.5] becomes [1, 2].
            double drawMin = _whole ? Math.Ceiling(min) : min;
            double drawMax = _whole ? Math.Floor(max) : max;
            // low is the least this draw can be if every later draw takes drawMax; high is the
            // most if they all take drawMin. For a total of 10 over 3 draws in [0, 4]: low = 10 -
            // 2 * 4 = 2, high = 4, and the mean is 3.33.
            double low = Math.Max(drawMin, totalLeft - (drawsLeft - 1) * drawMax);
            double high = Math.Min(drawMax, totalLeft - (drawsLeft - 1) * drawMin);
            double mean = totalLeft / drawsLeft;

            double value;
            if (low > high)
            {
                // the total can't be reached within the bounds: stay as close to it as they allow
                value = Math.Min(drawMax, Math.Max(drawMin, mean));
            }
            else
            {
                // spread is the distance to the nearer bound, so draws are symmetric around the
                // mean and keep it. In the example above, spread = min(1.33, 0.67) = 0.67, so the
                // draw falls in [2.67, 4[.
                mean = Math.Min(high, Math.Max(low, mean));
                double spread = Math.Min(mean - low, high - mean);
                value = mean + (randomizer.Range(0f, 1f) * 2.0 - 1.0) * spread;
            }

            if (_whole)
            {
                double floor = Math.Floor(value);
                // Rounds up with a probability equal to the fraction: 2.3 becomes 3 three times in
                // ten, so the mean of 2.3 is kept.
                value = randomizer.Value < value - floor ? floor + 1 : floor;
                value = Math.Min(drawMax, Math.Max(drawMin, value));
            }

            drawsLeft--;
            // The rounded value is taken off, so rounding gaps are made up by the next draws.
            totalLeft -= value;
            return value;
        }
    }
}

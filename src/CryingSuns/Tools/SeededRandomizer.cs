using System;
using System.Collections.Generic;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
	/// <summary>
	/// Deterministic random generator: every draw is a function of the seed and of the number of draws made
	/// before it, so that a seed and a generation count restore the exact same sequence.
	/// </summary>
	public class SeededRandomizer
	{
		/// <summary>
		/// The splitmix64 increment: multiplying the draw count by it spreads neighbouring counts
		/// far apart before Mix.
		/// </summary>
		private const ulong GOLDEN_GAMMA = 0x9E3779B97F4A7C15UL;

		/// <summary>
		/// Used only for unpredictable seeds; locked because System.Random is not thread safe.
		/// </summary>
		private static readonly Random seedSource = new Random();

		private int seed;
		private int generationCount;
		private int startGenerationCount;
		private ulong streamKey;

		public int Seed { get { return seed; } }
		public int GenerationCount { get { return generationCount; } }

		#region Constructors
		/// <summary>
		/// A randomizer with an unpredictable seed.
		/// </summary>
		public SeededRandomizer() : this(-1, 0)
		{
		}

		/// <summary>
		/// A negative seed means an unpredictable one.
		/// </summary>
		public SeededRandomizer(int _seed) : this(_seed, 0)
		{
		}

		/// <summary>
		/// A randomizer positioned after _generationCount draws of the sequence of _seed (a negative seed means an unpredictable one).
		/// </summary>
		public SeededRandomizer(int _seed, int _generationCount)
		{
			seed = _seed >= 0 ? _seed : NewUnpredictableSeed();
			// The whole sequence depends only on this key and the draw count.
			streamKey = Mix((ulong)(uint)seed);
			Reset(_generationCount);
			// Kept so that ToSerializableData(true) can replay from this position.
			startGenerationCount = generationCount;
		}
		#endregion

		#region Sequence control
		/// <summary>
		/// Goes back in the sequence, to the position reached after _generationCount draws (the start by default).
		/// </summary>
		public void Reset(int _generationCount = 0)
		{
			Assert.IsTrue(_generationCount >= 0, "A generation count can't be negative: " + _generationCount);
			// The count is the only state besides the key, so moving to any position costs
			// nothing.
			generationCount = Math.Max(0, _generationCount);
		}

		/// <summary>
		/// Skips _count draws, as if they had been made.
		/// </summary>
		public void FastForward(int _count)
		{
			Assert.IsTrue(_count >= 0, "Can't fast forward of a negative count: " + _count);
			generationCount += Math.Max(0, _count);
		}

		/// <summary>
		/// A randomizer of its own sequence. With a seed of 0 or more, the child depends only on this randomizer's
		/// seed and on _seed, and costs no draw; with a negative seed, its seed is drawn from this randomizer.
		/// </summary>
		public SeededRandomizer CreateChild(int seed = -1)
		{
			int childSeed;
			if (seed >= 0)
			{
				// The child depends only on the parent key and _seed, and does not move the
				// parent's count. The shift by 33 keeps 31 bits, so the child seed is never
				// negative and never replaced by an unpredictable one.
				childSeed = (int)(Mix(streamKey ^ Mix((ulong)(uint)seed + GOLDEN_GAMMA)) >> 33);
			}
			else
			{
				// IntValue is never negative, so the child stays seeded; this costs one draw of
				// the parent.
				childSeed = IntValue;
			}
			return new SeededRandomizer(childSeed, 0);
		}
		#endregion

		#region Draws
		/// <summary>
		/// A float in [0, 1[.
		/// </summary>
		public float Value
		{
			// Top 24 bits times 2^-24: at most 1 - 2^-24, so 1 is never reached and every value is
			// exact in a float.
			get { return (NextBits() >> 40) * (1f / (1 << 24)); }
		}

		/// <summary>
		/// An int in [0, int.MaxValue].
		/// </summary>
		public int IntValue
		{
			// Top 31 bits, so the result is never negative.
			get { return (int)(NextBits() >> 33); }
		}

		public bool BoolValue
		{
			get { return (NextBits() >> 63) == 1UL; }
		}

		/// <summary>
		/// An int in [_min, _max[ (_min when the range is empty).
		/// </summary>
		public int Range(int _min, int _max)
		{
			// Drawn before the empty-range check, so every call costs exactly one draw and later
			// positions stay the same.
			double unit = NextUnitDouble();
			if (_max <= _min)
			{
				return _min;
			}
			// long keeps _max - _min from overflowing, for example with Range(int.MinValue,
			// int.MaxValue).
			long value = _min + (long)(unit * ((long)_max - _min));
			// Keeps _max excluded even if the product rounds up.
			return (int)Math.Min(value, (long)_max - 1);
		}

		/// <summary>
		/// A float in [_min, _max[.
		/// </summary>
		public float Range(float _min, float _max)
		{
			float value = _min + (float)(NextUnitDouble() * (_max - _min));
			// The float cast can round up to _max; that value is mapped to _min so _max stays
			// excluded.
			if (_max > _min && value >= _max)
			{
				value = _min;
			}
			return value;
		}

		/// <summary>
		/// True with a probability of _probability (0 = never, 1 = always).
		/// </summary>
		public bool TestPercent(float _probability)
		{
			// Value is in [0, 1[, so 0 is never true and 1 is always true.
			return Value < _probability;
		}

		public T PickFrom<T>(IList<T> _list)
		{
			Assert.IsTrue(_list != null && _list.Count > 0, "Can't pick from an empty list");
			// Range is still called on an empty list, so the draw is made and the position stays
			// the same.
			int index = Range(0, _list == null ? 0 : _list.Count);
			if (_list == null || _list.Count == 0)
			{
				return default(T);
			}
			return _list[index];
		}

		/// <summary>
		/// The index of an entry picked with a probability proportional to its weight, -1 if no weight is positive.
		/// </summary>
		public int WeightedChoice(IList<float> _weights)
		{
			float total = 0f;
			for (int i = 0; i < _weights.Count; i++)
			{
				if (_weights[i] > 0f)
				{
					total += _weights[i];
				}
			}
			// Drawn before the total check, so the call costs one draw even when it returns -1.
			float target = Value * total;
			if (total <= 0f)
			{
				return -1;
			}
			int lastPositive = -1;
			float cumulated = 0f;
			for (int i = 0; i < _weights.Count; i++)
			{
				if (_weights[i] > 0f)
				{
					cumulated += _weights[i];
					lastPositive = i;
					// For the weights 1, 0 and 3, the total is 4; a target of 2.4 passes the sum 1
					// and stops at the sum 4, giving index 2.
					if (target < cumulated)
					{
						return i;
					}
				}
			}
			// Float rounding can leave the target at or above the last sum; the last positive
			// entry then takes it.
			return lastPositive;
		}

		/// <summary>
		/// The index of an item picked with a probability proportional to its Weight, -1 if no weight is positive.
		/// </summary>
		public int WeightedChoiceItems<T>(IList<T> _items) where T : IWeighted
		{
			List<float> weights = PoolList<float>.Reserve();
			for (int i = 0; i < _items.Count; i++)
			{
				weights.Add(_items[i].Weight);
			}
			int index = WeightedChoice(weights);
			PoolList<float>.Free(weights);
			return index;
		}
		#endregion

		/// <summary>
		/// The save form of a randomizer that goes on from where it is.
		/// </summary>
		public SerializableSeededRandomizer ToSerializableData()
		{
			// The current count: the loaded randomizer goes on after the last draw made.
			return new SerializableSeededRandomizer() { seed = seed, generationCount = generationCount };
		}

		/// <summary>
		/// The save form of a randomizer that replays its draws when loaded: from where it was created (its own start) if
		/// setCallCountToSelfValue, else from the start of its seed's sequence.
		/// </summary>
		public SerializableSeededRandomizer ToSerializableData(bool setCallCountToSelfValue)
		{
			return new SerializableSeededRandomizer()
			{
				seed = seed,
				generationCount = setCallCountToSelfValue ? startGenerationCount : 0
			};
		}

		#region Generator
		private double NextUnitDouble()
		{
			// Top 53 bits: every value is an exact double in [0, 1[.
			return (NextBits() >> 11) * (1.0 / (1UL << 53));
		}

		/// <summary>
		/// The draw number generationCount of the sequence, then one step forward.
		/// </summary>
		private ulong NextBits()
		{
			// Counted first, so the first draw uses count 1, and after Reset(n) the next draw is
			// number n + 1.
			generationCount++;
			// Draw n depends only on streamKey and n, which is what lets Reset and FastForward
			// jump anywhere.
			return Mix(streamKey + (ulong)(uint)generationCount * GOLDEN_GAMMA);
		}

		/// <summary>
		/// splitmix64's finalizer: spreads every input bit over the whole output.
		/// </summary>
		private static ulong Mix(ulong _value)
		{
			ulong z = _value;
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
			return z ^ (z >> 31);
		}

		private static int NewUnpredictableSeed()
		{
			lock (seedSource)
			{
				// The upper bound is excluded: the seed is in [0, int.MaxValue[ and never
				// negative.
				return seedSource.Next(0, int.MaxValue);
			}
		}
		#endregion
	}
}

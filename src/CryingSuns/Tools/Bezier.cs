/*
 * Cubic Bezier curves and chains of them, with sampling by parameter and by distance along the
 * curve. Bezier evaluates one curve from four control points and estimates arc length by summing
 * straight chords between sampled points. BezierPath keeps a list of segments, each stored with
 * its length sampled at 100 steps, plus a running total. Points are appended one at a time, and
 * SmoothAt can align the handles at a joint. Queries by percent or distance walk the cached
 * lengths to pick a segment, then hand the remainder to that segment's Bezier methods.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
	/// <summary>
	/// A path that can be sampled by parameter, measured between two percents, and walked by
	/// distance; the distance method returns the length it actually covered.
	/// </summary>
	public interface SpacialPath
	{
		float GetLength(float _startPercent, float _endPercent);
		Vector3 GetPointAtPercent(float _percent);
		float GetPointAtDistance(float _amount, out Vector3 _position);
	}

	/// <summary>
	/// startPoint and endPoint are on the curve, while the two tangent points are handles that pull
	/// it.
	/// </summary>
	public struct Bezier : SpacialPath
	{
		public Vector3 startPoint;
		public Vector3 tangentStartPoint;
		public Vector3 tangentEndPoint;
		public Vector3 endPoint;

		public Bezier(Vector3 _startPoint, Vector3 _p1, Vector3 _p2, Vector3 _endPoint)
		{
			this.startPoint = _startPoint;
			this.tangentStartPoint = _p1;
			this.tangentEndPoint = _p2;
			this.endPoint = _endPoint;
		}

		public void UpdatePath(Vector3 _startPoint, Vector3 _p1, Vector3 _p2, Vector3 _endPoint)
		{
			this.startPoint = _startPoint;
			this.tangentStartPoint = _p1;
			this.tangentEndPoint = _p2;
			this.endPoint = _endPoint;
		}

		public Vector3 GetPointAtPercent(float _percent)
		{
			return ComputeBezierPoint(_percent, startPoint, tangentStartPoint, tangentEndPoint, endPoint);
		}

		public float GetPointAtDistance(float _amount, out Vector3 _position)
		{
			return GetPointAtDistance(_amount, out _position, 10);
		}

		/// <summary>
		/// WARNING: SLOW!!
		/// </summary>
		public float GetPointAtDistance(float _amount, out Vector3 _position, int _precision)
		{
			// With a nonzero amount that the walk never reaches, the position stays at endPoint
			// and the sampled length of the whole curve is returned.
			_position = endPoint;
			float length = 0;
			if (_amount != 0) {
				// Sample count grows with precision and chord length and shrinks with the
				// requested distance; precision 10, chord 5 and amount 2 gives 25 samples at
				// percents i/25.
				float lasting = (_precision * Vector3.Distance(startPoint, endPoint)) / _amount;
				Vector3 previousPoint = GetPointAtPercent(0);
				for (int i = 1; i <= lasting; i++) {
					float percent = (i / lasting);
					Vector3 newPoint = GetPointAtPercent(percent);
					float addedLength = Vector3.Distance(previousPoint, newPoint);
					// The chord that would overshoot is split linearly; with 1.5 covered and a 1.0
					// chord toward 2.0, complete is 0.5, so the point lies halfway between samples
					// i-1 and i.
					if (length + addedLength > _amount) {
						float complete = ((_amount - length) / addedLength);
						float finalPercent = Mathf.Clamp01(((i - 1) + complete) / lasting);
						_position = GetPointAtPercent(finalPercent);
						// The real distance to the interpolated point is added, so the returned
						// length can differ a little from the amount asked for.
						length += Vector3.Distance(previousPoint, _position);
						break;
					}
					length += addedLength;
					previousPoint = newPoint;
				}
			} else {
				_position = startPoint;
			}
			return length;
		}

		public float GetStraightDistance()
		{
			// A single step from percent 0 to 1 measures only the chord between startPoint and
			// endPoint.
			return GetLength(1, 0, 1);
		}

		public float GetLength(float _startPercent = 0, float _endPercent = 1)
		{
			return GetLength(20, _startPercent, _endPercent);
		}

		/// <summary>
		/// Approximates arc length by the sum of _step chords between evenly spaced percents; more
		/// steps give a closer, never longer, estimate of the true curve length.
		/// </summary>
		public float GetLength(int _step, float startPercent = 0, float endPercent = 1)
		{
			float length = 0;
			Vector3 p1 = GetPointAtPercent(startPercent);
			for (int i = 1; i <= _step; i++) {
				Vector3 p2 = GetPointAtPercent(startPercent + i * (endPercent - startPercent) / _step);
				length += Vector3.Distance(p1, p2);
				p1 = p2;
			}
			return length;
		}

		/// <summary>
		/// Bernstein form of a cubic; at percent 0.5 the weights are 1/8, 3/8, 3/8 and 1/8 for the
		/// four points.
		/// </summary>
		public static Vector3 ComputeBezierPoint(float _percentCompletion, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			float rPercentCompletion = (1 - _percentCompletion);
			float t2 = _percentCompletion * _percentCompletion;
			float rtCompletion2 = rPercentCompletion*rPercentCompletion;

			return
				(rtCompletion2 * rPercentCompletion * p0)
				+ 3 * rtCompletion2 * _percentCompletion * p1
				+ 3 * rPercentCompletion * t2 * p2
				+ t2 * _percentCompletion * p3;
		}

		/// <summary>
		/// Derivative of the cubic per axis; at percent 0 it is 3 times (p1 - p0), so it points
		/// from the start toward the first handle.
		/// </summary>
		public static Vector3 InterpolateCubicBezierTan(float _percentCompletion, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			float rPercentCompletion = (1 - _percentCompletion);
			float t2 = _percentCompletion * _percentCompletion;
			float rtCompletion2 = rPercentCompletion * rPercentCompletion;

			float tanX = 3.0f * rtCompletion2 * (p1.x - p0.x)
				+ 6.0f * rPercentCompletion * _percentCompletion * (p2.x - p1.x)
				+ 3.0f * t2 * (p3.x - p2.x);

			float tanY = 3.0f * rtCompletion2 * (p1.y - p0.y)
				+ 6.0f * rPercentCompletion * _percentCompletion * (p2.y - p1.y)
				+ 3.0f * t2 * (p3.y - p2.y);

			float tanZ = 3.0f * rtCompletion2 * (p1.z - p0.z)
				+ 6.0f * rPercentCompletion * _percentCompletion * (p2.z - p1.z)
				+ 3.0f * t2 * (p3.z - p2.z);

			return new Vector3(tanX, tanY, tanZ);
		}
	}

	public struct BezierPath : SpacialPath
	{
		/// <summary>
		/// Each holder pairs a segment with its cached 100-step length; the length field is the sum
		/// of these and must be updated whenever a holder changes.
		/// </summary>
		List<BezierHolder> beziers;
		float length;

		private BezierPath(params Bezier[] _beziers)
		{
			length = 0;
			beziers = new List<BezierHolder>();
			foreach (Bezier b in _beziers) {
				AddBezier(b);
			}
		}

		private BezierPath(Vector2 _firstPoint, Vector2 _secondPoint, params Vector2[] _points)
		{
			length = 0;
			beziers = new List<BezierHolder>();
			Bezier b = new Bezier(_firstPoint, default(Vector2), default(Vector2), _secondPoint);
			AddBezier(b);
			foreach (Vector2 p in _points) {
				AddPoint(p);
				SmoothAt(beziers.Count - 1);
			}
		}

		/// <summary>
		/// The new segment starts where the last one ends, so the chain stays continuous; its
		/// handles start at the origin until SmoothAt sets them.
		/// </summary>
		public void AddPoint(Vector2 _point)
		{
			Assert.IsTrue(beziers.Count >= 1, "You must add first Bezier before adding points");
			Bezier currentEnd = beziers[beziers.Count - 1].bezier;
			Bezier newBezier = new Bezier(currentEnd.endPoint, default(Vector2), default(Vector2), _point);
			AddBezier(newBezier);
		}

		public void SmoothAt(int _pointIndex)
		{
			if (_pointIndex == 0)
			{
				Bezier first = beziers[_pointIndex].bezier;
				first.tangentStartPoint = default(Vector2);
			}
			else if (_pointIndex < beziers.Count)
			{
				Bezier current = beziers[_pointIndex].bezier;
				Bezier previous = beziers[_pointIndex - 1].bezier;
				// The direction runs from the previous segment's start to this segment's end and
				// is taken in two dimensions, so z is dropped.
				Vector2 normalizedDirection = (current.endPoint - previous.startPoint).normalized;
				// Both handles lie on the same line through the joint, each a third of its own
				// segment's chord away, which makes the curve's direction continuous there.
				current.tangentStartPoint = current.startPoint + (Vector3)(normalizedDirection * Vector3.Distance(current.startPoint, current.endPoint) / 3);
				previous.tangentEndPoint = previous.endPoint - (Vector3)(normalizedDirection * Vector3.Distance(previous.startPoint, previous.endPoint) / 3);
				SetBezier(_pointIndex - 1, previous);
				SetBezier(_pointIndex, current);
			}
			else
			{
				Bezier last = beziers[beziers.Count - 1].bezier;
				last.tangentEndPoint = default(Vector2);
			}
		}

		private void SetBezier(int _index, Bezier _bezier)
		{
			// The total is adjusted by the difference between the new and old cached lengths
			// rather than recomputed.
			float d = _bezier.GetLength(100, 0, 1);
			length += d - beziers[_index].bezierLength;
			beziers[_index] = new BezierHolder() { bezier = _bezier, bezierLength = d };
		}

		public void AddBezier(Bezier _bezier)
		{
			float d = _bezier.GetLength(100, 0, 1);
			beziers.Add(new BezierHolder() { bezier = _bezier, bezierLength = d });
			length += d;
		}

		public float GetLength(float _startPercent, float _endPercent)
		{
			float result = 0;
			foreach (BezierHolder bh in beziers) {
				result += bh.bezierLength;
			}
			// The total is scaled by the span of percents, so only the difference between the two
			// percents matters.
			return result * (_endPercent - _startPercent);
		}

		public Vector3 GetPointAtPercent(float _percent)
		{
			int current = 0;
			float currentBezierPercentLength = beziers[current].bezierLength / length;
			float currentCoveredPercentLength = 0;
			// Cumulative length fractions are walked; with segments of 3 and 1 the bounds are 0.75
			// and 1.0, so percent 0.9 selects the second segment.
			while (current < beziers.Count && (currentBezierPercentLength) < _percent) {
				currentCoveredPercentLength = currentBezierPercentLength;
				current++;
				if (current < beziers.Count)
					currentBezierPercentLength += beziers[current].bezierLength / length;
			}

			if (current < beziers.Count) {
				Bezier b = beziers[current].bezier;
				// Continuing that example, (0.9 - 0.75) / 0.25 gives 0.6, which is used as the
				// curve parameter, not as a distance.
				float percentInBez = (_percent - currentCoveredPercentLength) / (currentBezierPercentLength - currentCoveredPercentLength);
				return b.GetPointAtPercent(percentInBez);
			} else {
				BezierHolder bh = beziers[beziers.Count - 1];
				return bh.bezier.GetPointAtPercent(1);
			}
		}


		public float GetPointAtDistance(float _distance, out Vector3 _position)
		{
			int current = 0;
			float currentBezLength = 0;
			// Segments are skipped while the distance lies past their cumulative end; a distance
			// exactly on a joint stays in the earlier segment.
			while (current < beziers.Count && currentBezLength + beziers[current].bezierLength < _distance) {
				currentBezLength += beziers[current].bezierLength;
				current++;
			}

			if (current < beziers.Count) {
				Bezier b = beziers[current].bezier;
				float sparedDist = _distance - currentBezLength;
				return currentBezLength + b.GetPointAtDistance(sparedDist, out _position);
			} else {
				BezierHolder bh = beziers[beziers.Count - 1];
				// Past the whole path, the last segment is walked for its own cached length, so
				// the position lands near its end and the return is about the total.
				return currentBezLength - bh.bezierLength + bh.bezier.GetPointAtDistance(beziers[beziers.Count - 1].bezierLength, out _position);
			}
		}
	}
}

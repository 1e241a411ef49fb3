/*
 * Two-dimensional intersection helpers: a segment-versus-segment test built on cross-product
 * determinants, a line-versus-circle solver using the quadratic formula, and a betweenness check
 * using distance sums. The methods keep no state and do not call each other.
 */
using UnityEngine;

namespace CryingSuns.Tools
{
	public static class Geometry
	{
		public static bool FasterLineSegmentIntersection(Vector2 _p1, Vector2 _p2, Vector2 _p3, Vector2 _p4)
		{
			Vector2 s1 = _p2 - _p1;
			Vector2 s2 = _p3 - _p4;

			Vector2 s = _p1 - _p3;
			float det = s2.y * s.x - s2.x * s.y;
			float t = s1.x * s.y - s1.y * s.x;
			float det2 = s1.y * s2.x - s1.x * s2.y;

			// line segments
			bool s_b = true;
			// check we don't have parallel segments
			if (det2 == 0)
			{
				// A zero determinant means the segments are parallel or collinear, and this test
				// then reports no intersection.
				return false;
			}

			// which sign does the parallelarogram have?
			if (det2 > 0)
			{
				// Instead of dividing, det is compared with det2 according to det2's sign, so the
				// parameter det / det2 must land in [0, 1].
				if (det < 0 || det > det2)
				{
					return false;
				}
			}
			else
			{
				if (det > 0 || det < det2)
				{
					return false;
				}
			}

			// check the other edge of the second segment
			if (s_b && det2 > 0)
			{
				if (t < 0 || t > det2)
				{
					s_b = false;
				}
			}
			else
			{
				if (t > 0 || t < det2)
				{
					s_b = false;
				}
			}

			return s_b;
		}

		public static int FindLineCircleIntersections(Vector2 _center, float _radius, Vector2 _point1, Vector2 _point2, out Vector2 _intersection1, out Vector2 _intersection2)
		{
			float dx, dy, A, B, C, det, t;

			dx = _point2.x - _point1.x;
			dy = _point2.y - _point1.y;

			A = dx * dx + dy * dy;
			B = 2 * (dx * (_point1.x - _center.x) + dy * (_point1.y - _center.y));
			C = (_point1.x - _center.x) * (_point1.x - _center.x) + (_point1.y - _center.y) * (_point1.y - _center.y) - _radius * _radius;

			// Points are p1 + t·(p2 − p1) with t unclamped, so the whole line counts; e.g. centre
			// (0,0), radius 1, p1 (−2,0), p2 (2,0) gives A 16, B −16, C 3, det 64, t 0.75 and
			// 0.25, hits (1,0) and (−1,0).
			det = B * B - 4 * A * C;
			if ((A <= 0.0000001) || (det < 0)) {

				// No real solutions.
				_intersection1 = new Vector2(float.NaN, float.NaN);
				_intersection2 = new Vector2(float.NaN, float.NaN);
				return 0;
			} else if (det == 0) {

				// One solution.
				t = -B / (2 * A);
				_intersection1 = new Vector2(_point1.x + t * dx, _point1.y + t * dy);
				_intersection2 = new Vector2(float.NaN, float.NaN); ;
				return 1;
			} else {

				// Two solutions.
				t = (float)((-B + Mathf.Sqrt(det)) / (2 * A));
				_intersection1 = new Vector2(_point1.x + t * dx, _point1.y + t * dy);
				t = (float)((-B - Mathf.Sqrt(det)) / (2 * A));
				_intersection2 = new Vector2(_point1.x + t * dx, _point1.y + t * dy);
				return 2;
			}
		}

		public static bool IsPointBetween(Vector2 _point, Vector2 _p1, Vector2 _p2)
		{
			float distTot = Vector2.Distance(_p1, _p2);
			float dist1 = Vector2.Distance(_p1, _point);
			float dist2 = Vector2.Distance(_p2, _point);

			// True when the two partial distances add up to the whole within Mathf.Approximately,
			// so points off the line or past an end fail.
			return Mathf.Approximately(distTot, (dist1 + dist2));
		}
	}
}

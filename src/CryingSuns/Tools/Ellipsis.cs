/*
 * Samples an ellipse outline into its own list of points, and also gives a moving position on that
 * ellipse over time. The constructor fixes the size, fills the points once and draws a speed from
 * the seeded randomizer for later time lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Tools
{
	[Serializable]
	public class Ellipsis : List<Vector3>
	{
		[SerializeField]
		int segmentsCount;
		float width;
		float height;

		float speed;

		public float Width {
			get { return width; }
		}

		public float Height {
			get { return height; }
		}

		public Ellipsis(int _segmentCount, float _width, float _height, SeededRandomizer _randomizer)
		{
			this.segmentsCount = _segmentCount;
			this.width = _width;
			this.height = _height;
			ComputePoints();
			this.speed = _randomizer.Range(1, 3);
		}

		private void ComputePoints()
		{
			this.Clear();
			for (int i = 0; i < segmentsCount; i++) {
				this.Add(ComputeVecFromPercent((float)i / (float)segmentsCount));
			}
			// Repeating the first point closes the loop; with 4 segments the list holds (0,h),
			// (w,0), (0,-h), (-w,0), (0,h).
			this.Add(this[0]);
		}

		private Vector3 ComputeVecFromPercent(float _percent, bool spherical = false, float _speed = 1)
		{
			Vector2 v = Vector2.zero;
			if (spherical) {
				v = Vector3.Slerp(v, Vector2.one, _percent);
			} else {
				v = Vector2.one * _percent;
			}
			v *= _speed * 360 * Mathf.Deg2Rad;
			float x = (Mathf.Sin(v.x) * width);
			float y = (Mathf.Cos(v.y) * height);
			return new Vector3(x, y, 0);
		}

		public Vector3 GetPositionForTime(float _time)
		{
			return ComputeVecFromPercent(_time, true, this.speed);
		}
	}
}

// Stand-in for Unity's RectTransform (anchors, pivot and a rect computed from the parent's rect), written from this project's calls.
using System;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public enum Edge
		{
			Left = 0,
			Right = 1,
			Top = 2,
			Bottom = 3,
		}

		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1,
		}

		private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_anchoredPosition = Vector2.zero;
		private Vector2 m_sizeDelta = new Vector2(100f, 100f);
		private Vector2 m_pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin
		{
			get => m_anchorMin;
			set => m_anchorMin = value;
		}

		public Vector2 anchorMax
		{
			get => m_anchorMax;
			set => m_anchorMax = value;
		}

		public Vector2 anchoredPosition
		{
			get => m_anchoredPosition;
			set => m_anchoredPosition = value;
		}

		public Vector2 sizeDelta
		{
			get => m_sizeDelta;
			set => m_sizeDelta = value;
		}

		public Vector2 pivot
		{
			get => m_pivot;
			set => m_pivot = value;
		}

		public Vector3 anchoredPosition3D
		{
			get => new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_localPosition.z);
			set
			{
				m_anchoredPosition = new Vector2(value.x, value.y);
				m_localPosition.z = value.z;
			}
		}

		// The corner of the rect nearest the origin, relative to the anchors (the pivot stays put when it changes).
		public Vector2 offsetMin
		{
			get => m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
			set
			{
				Vector2 offset = value - offsetMin;
				m_sizeDelta -= offset;
				m_anchoredPosition += Vector2.Scale(offset, Vector2.one - m_pivot);
			}
		}

		public Vector2 offsetMax
		{
			get => m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
			set
			{
				Vector2 offset = value - offsetMax;
				m_sizeDelta += offset;
				m_anchoredPosition += Vector2.Scale(offset, m_pivot);
			}
		}

		// The parent's rect in its own space; a RectTransform without a RectTransform parent measures from nothing.
		private Rect ParentRect => m_parent is RectTransform parentRect ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);

		// A screen-space Canvas at the root: Unity sizes it to the screen and centres it there.
		private bool IsScreenCanvas
		{
			get
			{
				if (m_parent is RectTransform || m_gameObject is null)
				{
					return false;
				}
				Canvas canvas = m_gameObject.GetComponent<Canvas>();
				return canvas is not null && canvas.renderMode != RenderMode.WorldSpace;
			}
		}

		// The rect in local space: the anchors' span of the parent's size plus sizeDelta, placed around the pivot.
		public Rect rect
		{
			get
			{
				if (IsScreenCanvas)
				{
					return new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height);
				}
				Rect parent = ParentRect;
				Vector2 size = Vector2.Scale(parent.size, m_anchorMax - m_anchorMin) + m_sizeDelta;
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}

		// The point of the parent's rect that anchoredPosition is measured from.
		private Vector2 AnchorReference
		{
			get
			{
				Rect parent = ParentRect;
				Vector2 anchor = new Vector2(
					m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x,
					m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y);
				return parent.min + Vector2.Scale(parent.size, anchor);
			}
		}

		internal override Vector3 GetLocalPosition()
		{
			if (IsScreenCanvas)
			{
				return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, m_localPosition.z);
			}
			Vector2 reference = AnchorReference;
			return new Vector3(reference.x + m_anchoredPosition.x, reference.y + m_anchoredPosition.y, m_localPosition.z);
		}

		internal override void SetLocalPosition(Vector3 _value)
		{
			Vector2 reference = AnchorReference;
			m_anchoredPosition = new Vector2(_value.x - reference.x, _value.y - reference.y);
			m_localPosition = _value;
		}

		public void SetInsetAndSizeFromParentEdge(Edge _edge, float _inset, float _size)
		{
			int axis = _edge == Edge.Top || _edge == Edge.Bottom ? 1 : 0;
			bool fromEnd = _edge == Edge.Top || _edge == Edge.Right;
			float anchor = fromEnd ? 1f : 0f;
			Vector2 min = m_anchorMin;
			Vector2 max = m_anchorMax;
			min[axis] = anchor;
			max[axis] = anchor;
			m_anchorMin = min;
			m_anchorMax = max;
			Vector2 size = m_sizeDelta;
			size[axis] = _size;
			m_sizeDelta = size;
			Vector2 position = m_anchoredPosition;
			position[axis] = fromEnd ? -_inset - _size * (1f - m_pivot[axis]) : _inset + _size * m_pivot[axis];
			m_anchoredPosition = position;
		}

		public void SetSizeWithCurrentAnchors(Axis _axis, float _size)
		{
			int axis = (int)_axis;
			Vector2 parentSize = ParentRect.size;
			Vector2 size = m_sizeDelta;
			size[axis] = _size - parentSize[axis] * (m_anchorMax[axis] - m_anchorMin[axis]);
			m_sizeDelta = size;
		}

		// Bottom-left, top-left, top-right, bottom-right.
		public void GetLocalCorners(Vector3[] _corners)
		{
			if (_corners == null || _corners.Length < 4)
			{
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			_corners[0] = new Vector3(r.xMin, r.yMin, 0f);
			_corners[1] = new Vector3(r.xMin, r.yMax, 0f);
			_corners[2] = new Vector3(r.xMax, r.yMax, 0f);
			_corners[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] _corners)
		{
			if (_corners == null || _corners.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			GetLocalCorners(_corners);
			for (int i = 0; i < 4; i++)
			{
				_corners[i] = TransformPoint(_corners[i]);
			}
		}
	}

	/// <summary>
	/// Unity's enum also has All and flags for the z position, rotation and scale, and this stub
	/// lacks them; the flags defined here carry the same values as Unity's.
	/// </summary>
	[Flags]
	public enum DrivenTransformProperties
	{
		None = 0,
		AnchoredPositionX = 2,
		AnchoredPositionY = 4,
		AnchorMinX = 256,
		AnchorMinY = 512,
		AnchorMaxX = 1024,
		AnchorMaxY = 2048,
		SizeDeltaX = 4096,
		SizeDeltaY = 8192,
		PivotX = 16384,
		PivotY = 32768,
	}

	// Records which properties of which RectTransforms a component drives (only the inspector reads it in Unity).
	public struct DrivenRectTransformTracker
	{
		private System.Collections.Generic.List<(Object driver, RectTransform target, DrivenTransformProperties properties)> m_tracked;

		public void Add(Object _driver, RectTransform _rectTransform, DrivenTransformProperties _drivenProperties)
		{
			m_tracked ??= new System.Collections.Generic.List<(Object, RectTransform, DrivenTransformProperties)>();
			m_tracked.Add((_driver, _rectTransform, _drivenProperties));
		}

		public void Clear()
		{
			m_tracked?.Clear();
		}
	}
}

/*
 * Offsets this object's anchored or local position against the mouse, up to offsetMax on each
 * axis.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
	/// <summary>
	/// Moves object slightly in relationship to the position of the mouse.
	/// </summary>
	public class MouseParallaxer : MonoBehaviour
	{
		[SerializeField] private bool sameRatio = true;
		[SerializeField] private float offsetMax;

		private Vector2 GetOffsetFromMouse()
		{
			// With the mouse at the left edge, t is 1 and x is +offsetMax; at the center x is 0;
			// at the right edge it is -offsetMax. The object therefore moves opposite to the
			// mouse.
			float _newX = Mathf.Lerp(-offsetMax, offsetMax, 1 - Input.mousePosition.x / Screen.width);
			float _newY = Mathf.Lerp(-offsetMax, offsetMax, 1 - Input.mousePosition.y / Screen.height);
			if (sameRatio)
			{
				// Scales X by the aspect ratio: at 1920x1080 with offsetMax 10 and the mouse at
				// the left edge, x becomes about 17.8.
				_newX *= (float)Screen.width / Screen.height;
			}

			return new Vector2(_newX, _newY);
		}

		private void Update()
		{
			// UI elements move by anchoredPosition, while other objects get localPosition with z
			// reset to 0 by the Vector2 conversion.
			if (transform is RectTransform _tr)
			{
				_tr.anchoredPosition = GetOffsetFromMouse();
			}
			else if (transform is Transform _t)
			{
				_t.localPosition = GetOffsetFromMouse();
			}
		}
	}
}

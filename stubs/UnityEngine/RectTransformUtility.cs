// Stand-in for Unity's RectTransformUtility (screen points onto a RectTransform's plane), written from this project's calls.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// Where the screen point meets the rect's plane, in world space: straight through the screen without a camera
		// (an overlay canvas), else along the camera's ray.
		public static bool ScreenPointToWorldPointInRectangle(RectTransform _rect, Vector2 _screenPoint, Camera _cam, out Vector3 _worldPoint)
		{
			_worldPoint = Vector3.zero;
			Vector3 screen = new Vector3(_screenPoint.x, _screenPoint.y, 0f);
			Ray ray = _cam == null
				? new Ray(new Vector3(screen.x, screen.y, _rect.position.z - 1000f), Vector3.forward)
				: _cam.ScreenPointToRay(screen);
			Plane plane = new Plane(_rect.rotation * Vector3.back, _rect.position);
			if (!plane.Raycast(ray, out float enter))
			{
				return false;
			}
			_worldPoint = ray.GetPoint(enter);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform _rect, Vector2 _screenPoint, Camera _cam, out Vector2 _localPoint)
		{
			_localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(_rect, _screenPoint, _cam, out Vector3 world))
			{
				return false;
			}
			Vector3 local = _rect.InverseTransformPoint(world);
			_localPoint = new Vector2(local.x, local.y);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform _rect, Vector2 _screenPoint, Camera _cam)
		{
			return ScreenPointToLocalPointInRectangle(_rect, _screenPoint, _cam, out Vector2 local) && _rect.rect.Contains(local);
		}
	}
}

// Stand-in for Unity's Camera, written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// A camera: its settings as set, and the projection between the world and the screen worked out from
	// its Transform (position and rotation), its field of view or orthographic size, and its viewport rect.
	// Nothing is rendered.
	public class Camera : Behaviour
	{
		private float m_Aspect = -1f;

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }

		// The width over the height: the pixel size's unless it was set.
		public float aspect
		{
			get => m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
			set => m_Aspect = value;
		}

		private int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
		private int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

		private Rect pixelRect
		{
			get
			{
				Rect r = rect;
				return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight);
			}
		}

		public int pixelWidth => (int)Math.Round(pixelRect.width);
		public int pixelHeight => (int)Math.Round(pixelRect.height);

		// The enabled cameras of active game objects.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c != null && c.isActiveAndEnabled) list.Add(c);
				return list.ToArray();
			}
		}

		public static int allCamerasCount => allCameras.Length;

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras)
					if (c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		// Nothing is rendered (the game's CameraTools renders through it).
		public void RenderWithShader(Shader shader, string replacementTag) { }

		// Copies the other camera's settings, and its place and layer, as Unity does.
		public void CopyFrom(Camera other)
		{
			if (other == null) throw new ArgumentNullException(nameof(other));
			fieldOfView = other.fieldOfView;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			nearClipPlane = other.nearClipPlane;
			rect = other.rect;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			cullingMask = other.cullingMask;
			depth = other.depth;
			targetTexture = other.targetTexture;
			depthTextureMode = other.depthTextureMode;
			m_Aspect = other.m_Aspect;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		// Half the view's height and width at one unit in front of the camera (perspective),
		// or half the view's size (orthographic).
		private float HalfHeight => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
		private float HalfWidth => HalfHeight * aspect;

		// Viewport: (0,0) bottom left, (1,1) top right of the camera's rect; z is the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float x, y;
			if (orthographic)
			{
				x = local.x / HalfWidth;
				y = local.y / HalfHeight;
			}
			else
			{
				float z = local.z != 0f ? local.z : 1e-7f;
				x = local.x / (z * HalfWidth);
				y = local.y / (z * HalfHeight);
			}
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f, z = position.z;
			Vector3 local = orthographic
				? new Vector3(x * HalfWidth, y * HalfHeight, z)
				: new Vector3(x * HalfWidth * z, y * HalfHeight * z, z);
			return transform.position + transform.rotation * local;
		}

		private Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		private Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		// From the near plane through the screen point.
		private Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}
}

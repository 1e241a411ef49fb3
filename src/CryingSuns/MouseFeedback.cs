/*
 * Drives the mouse cursor and a text label that follows it. SetCursor changes the hardware cursor
 * only when texture or hotspot differs from the cached pair; the label sits beside the pointer by
 * swapping its parent's anchors and pivot; LateUpdate moves this object to the pointer in canvas
 * space whenever the mouse moves. Start removes extra copies, then restores the default cursor and
 * hides label and cost container.
 */
using CryingSuns.Tools;
using CryingSuns.UI;
using TMPro;
using UnityEngine;
using CryingSuns.PlayerStatus;

namespace CryingSuns
{
	public class MouseFeedback : MonoBehaviour
	{
		public static readonly Vector2 HOTSTOP_DEFAULT = new Vector2( 0, 0 );

		/// <summary>
		/// Set only by the Instance getter, so HasInstance stays false until something has read
		/// Instance.
		/// </summary>
		private static MouseFeedback instance;
		
		[SerializeField]
		private TMP_Text additionalText;
		[SerializeField]
		private GameObject costContainer;

		private Texture2D defaultCursor;
		private Texture2D currentCursor;
		private Vector2 currentHotSpot;


		public static bool HasInstance
		{
			get { return instance != null; }
		}
		public static MouseFeedback Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<MouseFeedback>();
				}

				return instance;
			}
		}

		/// <summary>
		/// With more than one MouseFeedback in the scene, this one destroys its GameObject and
		/// skips initialization.
		/// </summary>
		void Start()
		{
			MouseFeedback[] others = FindObjectsOfType<MouseFeedback>();
			if (others.Length > 1)
			{
				Destroy(gameObject);
				return;
			}
			ResetDefaultCursor();
			ResetAll();
		}

		public void SetCursorWithCenteredHotspot(Texture2D _cursorTexture)
		{
			// The hotspot is the fixed pixel (32,32) from the texture's top-left, whatever the
			// texture size.
			SetCursor(_cursorTexture, new Vector2(32, 32));
		}
		public void SetCursor(Texture2D _cursorTexture, Vector2? _hotSpot = null)
		{
			// An omitted hotspot means the top-left corner; the cache skips Cursor.SetCursor when
			// callers repeat the same cursor every frame.
			Vector2 hotspot = _hotSpot == null ? HOTSTOP_DEFAULT : _hotSpot.Value;
			if (currentCursor != _cursorTexture ||	hotspot != currentHotSpot )
			{
				Cursor.SetCursor(_cursorTexture, hotspot, CursorMode.Auto);
				currentCursor = _cursorTexture;
				currentHotSpot = hotspot;
			}
		}
		public void SetDefaultCursor(Texture2D _cursorTexture)
		{
			defaultCursor = _cursorTexture;
			SetCursor(_cursorTexture);
		}
		/// <summary>
		/// Only stores the configured cursor; it appears on the next ResetTextAndCursor.
		/// </summary>
		public void ResetDefaultCursor()
		{
			CursorsConfiguration conf = GameConfig.Configuration.CursorsConfiguration;
			defaultCursor = conf.DefaultCursor;
		}

		public void SetAdditionalText(string _text, Positionning _preferredPositionning = Positionning.BottomCenter)
		{
			additionalText.text = _text;
			additionalText.gameObject.SetActive(true);
			UpdateAdditionalTextOffsetPosition(_preferredPositionning);
		}
		public void UpdateAdditionalTextOffsetPosition(Positionning _preferredPositionning)
		{
			RectTransform rt = additionalText.transform.parent as RectTransform;
			Vector2 anchor = Vector2.zero;
			Vector2 pivot = Vector2.zero;

			bool preferRight;
			bool preferCenterH;
			// Default mode follows the pointer: at x = 1500 on a 1920-wide screen it is past 960,
			// so anchor x 0 with pivot x 1 puts the label left of the pointer. Explicit flags
			// check right before horizontal centre.
			if (_preferredPositionning == Positionning.Default)
			{
				preferRight = Input.mousePosition.x > Screen.width / 2;
				preferCenterH = false;
			}
			else
			{
				preferRight = (_preferredPositionning & Positionning.RightAnchored) == Positionning.RightAnchored;
				preferCenterH = (_preferredPositionning & Positionning.MiddleHorizontalAnchored) == Positionning.MiddleHorizontalAnchored;
			}

			if (preferRight)
			{
				anchor.x = 0;
				pivot.x = 1;
			}
			else if (preferCenterH)
			{
				anchor.x = .5f;
				pivot.x = .5f;
			}
			else
			{
				anchor.x = 1;
				pivot.x = 0;
			}

			bool preferDown;
			bool preferCenterV;
			if (_preferredPositionning == Positionning.Default)
			{
				preferDown = Input.mousePosition.y < Screen.height / 2;
				preferCenterV = false;
			}
			else
			{
				preferDown = (_preferredPositionning & Positionning.BottomAnchored) == Positionning.BottomAnchored;
				preferCenterV = (_preferredPositionning & Positionning.MiddleVerticalAnchored) == Positionning.MiddleVerticalAnchored;
			}

			if (preferDown)
			{
				anchor.y = 1;
				pivot.y = 0;
			}
			else if (preferCenterV)
			{
				anchor.y = .5f;
				pivot.y = .5f;
			}
			else
			{
				anchor.y = 0;
				pivot.y = 1;
			}

			rt.anchorMin = anchor;
			rt.anchorMax = anchor;
			rt.pivot = pivot;
		}
		public void ResetTextAndCursor()
		{
			SetCursor(defaultCursor, HOTSTOP_DEFAULT);
			additionalText.text = "";
			additionalText.gameObject.SetActive(false);
		}
		public void ResetAll()
		{
			ResetTextAndCursor();
			costContainer.gameObject.SetActive(false);
		}

		private void LateUpdate()
		{
			// Repositions only on frames where either mouse axis reports movement.
			if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
			{
				UpdatePosition();
			}
		}

		private void UpdatePosition()
		{
			Vector2 pos = new Vector2();
			// A null camera is what Unity expects for a Screen Space Overlay canvas; the result is
			// the pointer in the canvas's local space.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				GetComponentInParent<Canvas>().GetComponent<RectTransform>(), Input.mousePosition,
				null, out pos);
			((RectTransform)transform).anchoredPosition = pos;
		}
	}
}

/*
 * Manages popups that use a UIGroupManager for their fade and either stay where they are or follow
 * a source transform, clamped inside the parent canvas. A static map from display channel to popup
 * holds one registered popup per channel. For a non-empty channel, Show hides the previous popup
 * and registers itself, while the hide paths and OnDestroy unregister only if this popup is still
 * the registered one. The generic subclass places the popup from a UI or world source, then calls
 * Show and finally the abstract Fill with the item. Update watches the source each frame: it
 * re-places world-sourced popups when fixedPosition is off, and hides shown popups whose source is
 * gone or inactive.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.UITools
{
	[RequireComponent(typeof(UIGroupManager))]
	public abstract class PopupUI : MonoBehaviour
	{
		/// <summary>
		/// Clearance subtracted from the canvas height when the generic Show clamps a popup placed
		/// beside a UI source.
		/// </summary>
		protected const int BOTTOM_MARGIN = 120;

		[SerializeField]
		private string displayChannel = "default";

		[SerializeField]
		protected bool fixedPosition = true;

		[SerializeField]
		protected bool instantHideAtAwake = true;

		protected Transform source;

		protected Camera cameraForPositioning;

		private RectTransform rectTransform;

		private UIGroupManager uiGroupManager;

		/// <summary>
		/// Shared by every PopupUI instance; maps a display channel to the popup last shown on it.
		/// </summary>
		private static Dictionary<string, PopupUI> popupByChannel = new Dictionary<string, PopupUI>();

		public RectTransform RectTransform
		{
			get
			{
				if (rectTransform == null)
				{
					rectTransform = GetComponent<RectTransform>();
				}
				return rectTransform;
			}
		}

		/// <summary>
		/// Width used for clamping is the popup's own sizeDelta width plus the widths of active
		/// AbilityViz children: 300 plus two active 80-wide children gives 460, and inactive
		/// children add nothing.
		/// </summary>
		protected float ComputedWidth
		{
			get
			{
				float width = RectTransform.sizeDelta.x;
				AbilityViz[] componentsInChildren = GetComponentsInChildren<AbilityViz>();
				foreach (AbilityViz abilityViz in componentsInChildren)
				{
					if (abilityViz.gameObject.activeSelf)
					{
						width += abilityViz.GetComponent<RectTransform>().sizeDelta.x;
					}
				}
				return width;
			}
		}

		protected float ComputedHeight => RectTransform.sizeDelta.y;

		private UIGroupManager UiGroupManager
		{
			get
			{
				if (uiGroupManager == null)
				{
					uiGroupManager = GetComponent<UIGroupManager>();
				}
				return uiGroupManager;
			}
		}

		protected Camera UICamera()
		{
			IListExtensions.ETryPickFirstWithCondition(Camera.allCameras, out Camera _collection, (Camera _item) => _item.tag == "UICam");
			return _collection;
		}

		private void Start()
		{
			// Start runs after every Awake, so a UIGroupManager set to show on Awake is hidden
			// again here when instantHideAtAwake is set.
			if (instantHideAtAwake)
			{
				InstantHide();
			}
		}

		public void Show()
		{
			// Re-showing the popup that is already registered skips the hide.
			if (displayChannel != "" && popupByChannel.TryGetValue(displayChannel, out PopupUI value) && value != this)
			{
				value.Hide();
			}
			UiGroupManager.Show();
			// Registration happens even for an empty channel name and overwrites any previous
			// entry.
			popupByChannel[displayChannel] = this;
		}

		public void InstantShow(RectTransform _source)
		{
			// Records the source but neither positions the popup nor touches the channel registry.
			source = _source;
			UiGroupManager.InstantShow();
		}

		public void InstantHide()
		{
			UiGroupManager.InstantHide();
			source = null;
			UnregisterFromChannel();
		}

		public virtual void Hide(float _duration = -1f)
		{
			source = null;
			// A negative duration uses the group's own fade settings; a non-negative one fades
			// with no delay over that many seconds.
			if (_duration >= 0f)
			{
				UiGroupManager.Hide(0f, _duration);
			}
			else
			{
				UiGroupManager.Hide();
			}
			UnregisterFromChannel();
		}

		private void UnregisterFromChannel()
		{
			// Hiding an older popup therefore never unregisters a newer popup on the same channel.
			if (popupByChannel.TryGetValue(displayChannel, out PopupUI value) && value == this)
			{
				popupByChannel.Remove(displayChannel);
			}
		}

		private void OnDestroy()
		{
			UnregisterFromChannel();
		}

		/// <summary>
		/// Converts world to screen through cameraForPositioning, then screen back to a point on
		/// the canvas plane through the UI camera, so cameraForPositioning must already be set, as
		/// the world-source Show does.
		/// </summary>
		protected void RefreshPositionFromWorldSource()
		{
			if (source is RectTransform)
			{
				Assert.IsTrue(condition: false, "RefreshPositionFromWorldSource Must be called only for world object " + source + " is a canvas object");
				return;
			}
			Vector3 position = cameraForPositioning.WorldToScreenPoint(source.position);
			Vector3 worldPoint = Vector3.one;
			RectTransform component = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
			RectTransformUtility.ScreenPointToWorldPointInRectangle(component, position, UICamera(), out worldPoint);
			float horizontalMargin = 30f;
			float verticalMargin = 0f;
			base.transform.position = worldPoint;
			// Shifts right by 30 but keeps 30 between the right edge and the canvas edge: canvas
			// 1920 wide, ComputedWidth 400 and anchored x 1700 give min(1730, 1490) = 1490.
			float x = Mathf.Min(RectTransform.anchoredPosition.x + horizontalMargin, component.sizeDelta.x - ComputedWidth - horizontalMargin);
			// Floors anchored y at -(canvas height - popup height): canvas 1080, popup 300 and
			// anchored y -900 give -780.
			float y = Mathf.Max(RectTransform.anchoredPosition.y - verticalMargin, 0f - (component.sizeDelta.y - ComputedHeight + verticalMargin));
			RectTransform.anchoredPosition = new Vector2(x, y);
		}

		private void Update()
		{
			if (source != null && source.gameObject.activeInHierarchy)
			{
				// UI-sourced popups are placed once in Show and are not followed.
				if (!fixedPosition && !(source is RectTransform))
				{
					RefreshPositionFromWorldSource();
				}
			}
			else if (UiGroupManager.State == UIGroupManagerState.shown)
			{
				// Once its group is fully shown, a popup with a null or inactive source fades out
				// over 0.15 s; this includes popups shown without a source.
				Hide(0.15f);
			}
		}
	}
	public abstract class PopupUI<T> : PopupUI
	{
		public abstract void Fill(T _itemToDisplay);

		public void Show(T _itemToDisplay, RectTransform _source, RectTransform _parent = null)
		{
			source = _source;
			if (_source != null && !fixedPosition)
			{
				if (_parent == null)
				{
					// The default anchor is the source's grandparent, which must be a
					// RectTransform for the cast to yield a value.
					_parent = (_source.transform.parent.parent as RectTransform);
				}
				RectTransform rectTransform = _parent;
				Vector3[] array = new Vector3[4];
				rectTransform.GetWorldCorners(array);
				// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 2
				// places the popup at the anchor's top-right corner.
				base.transform.position = array[2];
				RectTransform component = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
				// Floors y at -(canvas height - BOTTOM_MARGIN - popup height): a canvas of 1080
				// and a height of 300 give -660.
				float y = Mathf.Max(RectTransform.anchoredPosition.y, 0f - (component.sizeDelta.y - BOTTOM_MARGIN - ComputedHeight));
				RectTransform.anchoredPosition = RectTransform.anchoredPosition.EWithY(y);
			}
			Show();
			Fill(_itemToDisplay);
		}

		public void Show(T _itemToDisplay, Transform _source, Camera _camera)
		{
			source = _source;
			if (_source != null && !fixedPosition)
			{
				// Kept for later refreshes in Update as well as for this first placement.
				cameraForPositioning = _camera;
				RefreshPositionFromWorldSource();
			}
			Show();
			Fill(_itemToDisplay);
		}
	}
}

/*
 * Keeps this RectTransform's width equal to the reference frame's height times the smaller of two
 * ratios: the frame's own aspect and a configured cap. Only the horizontal size is driven through
 * the tracker, so that field stays locked while the component is active. The width is recalculated
 * on enable and whenever Unity reports a dimension change on this rect. Disabling releases the
 * driven width and requests a layout rebuild.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    /// <summary>
	/// Resizes a RectTransform's width to fit the reference frame's aspect ratio, up to a maximum aspect.
	/// </summary>
	[ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class ConditionalFrameFitter : UIBehaviour
	{
		private RectTransform rectTransform
		{
			get
			{
				if (m_Rect == null)
					m_Rect = GetComponent<RectTransform>();
				return m_Rect;
			}
		}
        
        [SerializeField] private RectTransform referenceFrame;

        [SerializeField] private float maxApplicableAspect = 16.0f / 9.0f;

		private bool m_DelayedSetDirty = false;
        private RectTransform m_Rect;
        private DrivenRectTransformTracker m_Tracker;

		protected ConditionalFrameFitter()
		{}

		#region Unity Lifetime calls

        /// <inheritdoc />
        public override bool IsActive()
		{
			// Without a reference frame the component counts as inactive, so UpdateRect returns
			// before it reads the frame.
			return base.IsActive() && referenceFrame != null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetDirty();
		}

		protected override void OnDisable()
		{
			// Clearing the tracker first hands the width back to normal editing, and the rebuild
			// then lets layout recompute it.
			m_Tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected virtual void Update()
		{
			if (m_DelayedSetDirty)
			{
				m_DelayedSetDirty = false;
				SetDirty();
			}
		}

		#endregion

        protected override void OnRectTransformDimensionsChange()
        {
			UpdateRect();
        }

        private void UpdateRect()
        {
            if (!IsActive())
                return;
            
            // Clearing and re-adding keeps a single driven entry, SizeDeltaX, registered by this
            // component.
            m_Tracker.Clear();
			m_Tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaX);
			// Example: a 2560×1080 frame has an aspect of about 2.37, which is capped to 1.78, so
			// the width becomes 1080 × 1.78 ≈ 1920. A 1600×1200 frame (1.33) stays under the cap
			// and gives a width of 1600.
			var bestAspect = Mathf.Min((float)referenceFrame.rect.width / referenceFrame.rect.height, maxApplicableAspect);
			// SetSizeWithCurrentAnchors turns the target width into a sizeDelta relative to the
			// anchors, so stretched anchors still end at the computed width.
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, referenceFrame.rect.height * bestAspect);
        }

        private float GetSizeDeltaToProduceSize(float size, int axis)
        {
			// Example: for a requested 1000, a parent 800 wide and anchors 0.25 to 0.75, the
			// result is 1000 − 800 × 0.5 = 600.
			return size - GetParentSize()[axis] * (rectTransform.anchorMax[axis] - rectTransform.anchorMin[axis]);
        }

        private Vector2 GetParentSize()
        {
            RectTransform parent = rectTransform.parent as RectTransform;
            // With no RectTransform parent, the parent size is zero, so the size delta equals the
            // requested size.
            if (!(bool)parent)
                return Vector2.zero;
            return parent.rect.size;
        }

        #region Layout calls

        public virtual void SetLayoutHorizontal()
        {
		}

		public virtual void SetLayoutVertical()
		{
        }

		#endregion
        
		protected void SetDirty()
        {
            UpdateRect();
		}
    }
}

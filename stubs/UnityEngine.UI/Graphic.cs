// Stand-in for Unity's Graphic, written from this project's calls: a holder of colour and material that nothing draws.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        private RectTransform m_RectTransform;
        private Material m_MaterialForRendering;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        // The shared material the UI draws with when none is set.
        public virtual Material defaultMaterial
        {
            get
            {
                if (s_DefaultMaterial == null)
                    s_DefaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_DefaultMaterial;
            }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                    return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        // The material after every enabled IMaterialModifier of the object has had its turn, as of the last
        // rebuild (once a frame after SetMaterialDirty, or at once on reading it while dirty).
        public virtual Material materialForRendering
        {
            get
            {
                if (m_MaterialForRendering == null || GraphicRebuild.IsPending(this))
                    UpdateMaterial();
                return m_MaterialForRendering;
            }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                    m_RectTransform = transform as RectTransform;
                return m_RectTransform;
            }
        }

        public virtual void SetMaterialDirty()
        {
            if (IsActive())
                GraphicRebuild.Register(this);
        }

        public virtual void SetVerticesDirty()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        internal void UpdateMaterial()
        {
            GraphicRebuild.Unregister(this);
            Material result = material;
            var modifiers = new List<Component>(GetComponents<Component>());
            foreach (Component component in modifiers)
            {
                if (!(component is IMaterialModifier modifier))
                    continue;
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    continue;
                result = modifier.GetModifiedMaterial(result);
            }
            m_MaterialForRendering = result;
        }

        // Whether the point (in screen pixels) falls inside the graphic's rect, seen through the camera
        // (none for a canvas drawn over the screen).
        internal bool ContainsScreenPoint(Vector2 screenPoint, Camera eventCamera)
        {
            RectTransform rt = rectTransform;
            if (rt == null)
                return false;

            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                Vector3 p = eventCamera != null ? eventCamera.WorldToScreenPoint(corner) : corner;
                minX = Mathf.Min(minX, p.x);
                minY = Mathf.Min(minY, p.y);
                maxX = Mathf.Max(maxX, p.x);
                maxY = Mathf.Max(maxY, p.y);
            }
            return screenPoint.x >= minX && screenPoint.x <= maxX && screenPoint.y >= minY && screenPoint.y <= maxY;
        }
    }
}

/*
 * Recolours every child Image of an icon with configured colours for a normal or danger look, and
 * can stretch the icon over its parent. The Image array is gathered lazily on first use and then
 * reused, so images added later are not recoloured. SetColor keeps each image's own alpha, so
 * per-image transparency survives state changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    public class IconPrefab : MonoBehaviour
    {
        private Image[] images;

        public Image[] Images
        {
            get
            {
                if (images == null)
                {
                    images = GetComponentsInChildren<Image>();
                }
                return images;
            }
        }
        RectTransform RectTransform => transform as RectTransform;

        [SerializeField]
        protected IconState currentState;

        public virtual void SetState(IconState _newState)
        {
            // Only Normal and Danger are mapped; any other value leaves the icon and currentState
            // unchanged.
            switch (_newState)
            {
                case IconState.Normal:
                    SetNormalState(); break;
                case IconState.Danger:
                    SetDangerState(); break;
            }
        }

        public virtual void SetDangerState()
        {
            ColorsConfiguration colorsConfig = GameConfig.Configuration.ColorsConfiguration;
            SetColor(colorsConfig.DefaultDanger);
            currentState = IconState.Danger;
        }

        public virtual void SetExpanded(int _padding = 0)
        {
            // Anchors span the whole parent. With the default padding of 0 the rect matches the
            // parent exactly, while a padding of 10 makes it 10 units larger in each dimension and
            // shifts its pivot 10 units right and up.
            RectTransform.anchorMin = Vector2.zero;
            RectTransform.anchorMax = Vector2.one;
            RectTransform.anchoredPosition = new Vector2(_padding, _padding);
            RectTransform.sizeDelta = new Vector2(_padding, _padding);
        }

        public virtual void SetDeactivatedState()
        {
            ColorsConfiguration colorsConfig = GameConfig.Configuration.ColorsConfiguration;
            SetColor(colorsConfig.DefaultTransparent);
            currentState = IconState.Danger;
        }

        public virtual void SetNormalState()
        {
            ColorsConfiguration colorsConfig = GameConfig.Configuration.ColorsConfiguration;
            SetColor(colorsConfig.DefaultNeutral);
            currentState = IconState.Normal;
        }

        public virtual void SetColor(Color _c)
        {
            foreach (Image img in Images)
            {
                Color c = _c;
                // Example: setting red (1,0,0,1) on an image at alpha 0.4 gives (1,0,0,0.4).
                c.a = img.color.a;
                img.color = c;
            }
        }
    }
}

// Stand-in for Unity's LayoutElement, written from this project's calls: ignoreLayout takes the object out of its parent's layout.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;

        public virtual bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            // Unlike Unity's, this setter does not mark the layout for a rebuild.
            set { m_IgnoreLayout = value; }
        }
    }
}

// Stand-in for Unity's Behaviour (a component that can be enabled and disabled), written from this project's calls.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool m_enabled = true;

		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (m_gameObject is not null && !m_destroyed && m_gameObject.activeInHierarchy)
				{
					if (value)
					{
						Runtime.Enable(this);
					}
					else
					{
						Runtime.Disable(this);
					}
				}
			}
		}

		public bool isActiveAndEnabled => m_enabled && m_awoken && !m_destroyed && m_gameObject is not null && m_gameObject.activeInHierarchy;

		// Whether OnEnable ran last (so that OnDisable pairs with it).
		internal bool m_enableCalled;
	}
}

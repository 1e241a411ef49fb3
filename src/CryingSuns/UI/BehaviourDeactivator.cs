using UnityEngine;

namespace CryingSuns.UI
{
	/// <summary>
	/// Lighter component to use when you want to deactivate specific components of a hierarchy without
	/// having to deactivate its main node.
	/// The component lets OnEnable & OnDisable hooks enable or disable the listed components
	/// </summary>
	public class BehaviourDeactivator: MonoBehaviour
	{
		#region STEERING

		/// <summary>
		/// Enabling turns every listed behaviour on, whatever state it had before.
		/// </summary>
		void OnEnable()
		{
			foreach(Behaviour behaviour in behaviourToDeactivate)
				behaviour.enabled = true;
		}

		void OnDisable()
		{
			foreach(Behaviour behaviour in behaviourToDeactivate)
				behaviour.enabled = false;
		}

		#endregion



		/// <summary>
		/// Empty by default, so an unconfigured component toggles nothing.
		/// </summary>
		[TooltipAttribute("Components will be deactivated / reactivated on OnEnable & OnDisable Hoods")]
		[SerializeField] Behaviour[] behaviourToDeactivate = new Behaviour[0];
	}
} // End of namespace CryingSuns.UI

// Stand-in for Wwise's AkTriggerBase (a component that calls triggerDelegate when its trigger happens), written from this project's calls.
using UnityEngine;

public abstract class AkTriggerBase : MonoBehaviour
{
	public delegate void Trigger(GameObject in_gameObject);

	public Trigger triggerDelegate = null;
}

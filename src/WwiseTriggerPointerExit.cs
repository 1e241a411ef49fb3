/*
 * Invokes the inherited triggerDelegate with a null argument when a pointer leaves this object, if
 * one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WwiseTriggerPointerExit : AkTriggerBase, IPointerExitHandler
{
	public void OnPointerExit (PointerEventData eventData)
	{
		if ( triggerDelegate != null)
		{
			triggerDelegate(null);
		}
	}
}

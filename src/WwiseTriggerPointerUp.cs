/*
 * Invokes the inherited triggerDelegate with a null argument when a pointer is released over this
 * object, if one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WwiseTriggerPointerUp : AkTriggerBase, IPointerUpHandler
{
	public void OnPointerUp (PointerEventData eventData)
	{
		if ( triggerDelegate != null)
		{
			triggerDelegate(null);
		}
	}
}

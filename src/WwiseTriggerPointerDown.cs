/*
 * Invokes the inherited triggerDelegate with a null argument when a pointer presses this object,
 * if one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WwiseTriggerPointerDown : AkTriggerBase, IPointerDownHandler
{
	public void OnPointerDown (PointerEventData eventData)
	{
		if ( triggerDelegate != null)
		{
			triggerDelegate(null);
		}
	}
}

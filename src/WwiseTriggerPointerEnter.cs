/*
 * Invokes the inherited triggerDelegate with a null argument when a pointer enters this object, if
 * one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WwiseTriggerPointerEnter : AkTriggerBase, IPointerEnterHandler
{
	public void OnPointerEnter (PointerEventData eventData)
	{
		if ( triggerDelegate != null)
		{
			triggerDelegate(null);
		}
	}
}

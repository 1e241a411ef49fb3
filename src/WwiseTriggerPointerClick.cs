/*
 * Invokes the inherited triggerDelegate with a null argument when this object is clicked, if one
 * is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WwiseTriggerPointerClick : AkTriggerBase, IPointerClickHandler
{
	public void OnPointerClick (PointerEventData eventData)
	{
		if ( triggerDelegate != null)
		{
			triggerDelegate(null);
		}
	}
}

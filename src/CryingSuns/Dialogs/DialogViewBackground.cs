/*
 * Each frame, places the sprite at x 0 and y −padding under its parent DialogView and sizes it to
 * that view's rect plus padding on every side. For example, a 200×50 rect with padding 10 gives
 * 220×70. OnValidate does the same in edit mode only.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Dialogs
{	
	[RequireComponent( typeof( SpriteRenderer ) )]
	public class DialogViewBackground : MonoBehaviour
	{
		[SerializeField] float padding;
		
		void Update ()
		{
			RectTransform rectTransform = GetComponentInParent<DialogView>().transform as RectTransform;
			Vector3 localPosition = transform.localPosition;
			localPosition.x = 0f;
			localPosition.y = -padding;
			transform.localPosition = localPosition;
			GetComponent<SpriteRenderer>().size = rectTransform.sizeDelta + Vector2.one * padding * 2;
		}
		
		void OnValidate()
		{
			if ( Application.isPlaying )
				return;
			
			Update();
		}
	}
}

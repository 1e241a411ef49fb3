/*
 * Tracks a hovered flag and raises OnHoveredChanged only when the flag actually flips; Hoverable
 * is a plain object set by callers, while HoverableBehaviour drives the same flag from EventSystem
 * pointer enter and exit callbacks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CryingSuns.Tools
{
	public interface IHoverable
	{
		bool Hovered { get; set; }
		event UnityAction<IHoverable> OnHoveredChanged;
	}

	public class Hoverable : IHoverable
	{
		public bool hovered = false;

		public event UnityAction<IHoverable> OnHoveredChanged;

		public bool Hovered
		{
			get { return hovered; }
			set
			{
				if (value != Hovered) {
					hovered = value;
					OnHoveredChanged?.Invoke(this);
				}
			}
		}
	}

	public class HoverableBehaviour : MonoBehaviour, IHoverable, IPointerEnterHandler, IPointerExitHandler
	{
		public bool hovered = false;

		public event UnityAction<IHoverable> OnHoveredChanged;

		public bool Hovered
		{
			get { return hovered; }
			set
			{
				if (value != Hovered) {
					hovered = value;
					OnHoveredChanged?.Invoke(this);
				}
			}
		}

		void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
		{
			Hovered = true;
		}

		void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
		{
			Hovered = false;
		}

		private void OnDestroy()
		{
			// Clearing the flag on destruction gives listeners a final change to false, so nothing
			// stays marked hovered.
			if (Hovered) {
				Hovered = false;
			}
		}
	}
}

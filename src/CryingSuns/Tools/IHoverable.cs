/*
 * Exposes a settable hovered flag, with a change event that carries the item itself.
 */
using UnityEngine.Events;


namespace CryingSuns.Tools
{
    public interface IHoverable
    {
        event UnityAction<IHoverable> OnHoveredChanged;

        bool Hovered { get; set; }
    }
}

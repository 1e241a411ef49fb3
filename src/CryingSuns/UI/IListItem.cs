/*
 * Read-only data for a list entry: the underlying object, an icon, a label, info and sub-info.
 */
using UnityEngine;

namespace CryingSuns.UI
{
    public interface IListItem
    {
        object Item { get; }

        Sprite Icon { get; }

        string Label { get; }

        string Info { get; }

        string SubInfo { get; }
    }
}

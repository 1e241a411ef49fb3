/*
 * Read-only name, info text and icon sprite of an item.
 */
using UnityEngine;

namespace CryingSuns.Tools
{
    public interface IWithInfo
    {
        string Name { get; }

        string Info { get; }

        Sprite Icon { get; }
    }
}

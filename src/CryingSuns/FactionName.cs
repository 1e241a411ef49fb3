/*
 * Defines six faction names and two serializable structs that pair a faction with a color or with
 * a sprite icon.
 */
using System;
using UnityEngine;

namespace CryingSuns
{
    [Serializable]
    public struct FactionColor
    {
        public FactionName Name;
        public Color Color;
    }

    [Serializable]
    public struct FactionIcon
    {
        public FactionName FactionName;
        public Sprite Icon;
    }


    /// <summary>
    /// Unity stores enum fields by integer, so reordering these members would change which faction
    /// saved FactionColor and FactionIcon entries refer to.
    /// </summary>
    public enum FactionName
    {
        church,
        houseas,
        housekb,
        pirate,
        scrapper,
        empire,
    }
}

/*
 * Fills two text fields from a list of shortcuts, one line per shortcut in each so names and key
 * descriptions stay row-aligned; shortcuts whose category is "Hidden" are left out of both.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace CryingSuns
{
    public class DebugShortcutList : MonoBehaviour
    {
        [SerializeField]TextMeshProUGUI actionList;
        [SerializeField]TextMeshProUGUI shortcutList;

        public void InitShortcutList(List<Shortcut> _shortcutList)
        {
            string action = "";
            string shortcut = "";
            foreach (var item in _shortcutList)
            {
                if (item.category != "Hidden")
                {
                    // A null or empty category adds no suffix; with category "UI", an item named
                    // "Pause" reads "Pause (UI) :".
                    string category = string.IsNullOrEmpty(item.category) ? "" : " (" + item.category + ")";
                    action += item.name + category + " :\r\n";
                    shortcut += item.ShortCutDescription + "\r\n";
                }
            }
            shortcutList.text = shortcut;
            actionList.text = action;
        }
    }
}

using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace CryingSuns.Tools.Audio
{
    /// <summary>
    /// The game's sounds: posts the Wwise event linked to a name (<see cref="WwiseEventLinkNames"/>) or to a context of an
    /// event holder (a weapon's shot, a squadron's destruction...). The links are read from the table
    /// Resources/Audio/WwiseEventLinks: "named" maps a link name to its event, "contextual" maps a context
    /// ("weapon") to its event, or "assetPath/context" to the event of a holder that overrides the context's one.
    /// </summary>
    public static class WwiseEventLinks
    {
        /// <summary>
        /// The dialogs' tag that gives the music of a dialog ("music=solemn-calm").
        /// </summary>
        public const string MUSIC_TAG = "music";

        /// <summary>
        /// Resources path, without a file extension.
        /// </summary>
        private const string LINKS_RESOURCE_PATH = "Audio/WwiseEventLinks";
        private const string NAMED_LINKS_KEY = "named";
        private const string CONTEXTUAL_LINKS_KEY = "contextual";
        private const string DIALOG_TRIGGERED_SOUND_PREFIX = "DialogTriggeredSound";

        private static Dictionary<string, string> namedLinks;
        private static Dictionary<string, string> contextualLinks;
        private static GameObject globalEventObject;

        /// <summary>
        /// Posts the event linked to _linkName, on _gameObject, or on the global sound object when null.
        /// </summary>
        public static void TriggerNamedLink(WwiseEventLinkNames _linkName, GameObject _gameObject = null)
        {
            PostNamedLink(_linkName, _gameObject);
        }

        /// <summary>
        /// Posts the event of the context _contextKey of _holder (one of its WwiseContexts): the holder's own event when it
        /// overrides the context (AssetOverride, found under its AssetPath), else the context's event.
        /// </summary>
        public static void TriggerContextualLink(IWwiseEventHolder _holder, string _contextKey)
        {
            if (_holder == null)
            {
                Debug.LogWarning("WwiseEventLinks: no holder given for the context " + _contextKey);
                return;
            }
            if (_holder.WwiseContexts == null || Array.IndexOf(_holder.WwiseContexts, _contextKey) < 0)
            {
                Debug.LogWarning("WwiseEventLinks: " + _holder + " has no sound context " + _contextKey);
                return;
            }

            LoadLinks();
            string eventName = null;
            // The holder's own key is tried first. Example: asset path "Ships/A" with context
            // "weapon" looks up "Ships/A/weapon", then "weapon".
            if (_holder.AssetOverride && !string.IsNullOrEmpty(_holder.AssetPath))
            {
                contextualLinks.TryGetValue(_holder.AssetPath + "/" + _contextKey, out eventName);
            }
            if (string.IsNullOrEmpty(eventName))
            {
                contextualLinks.TryGetValue(_contextKey, out eventName);
            }
            if (string.IsNullOrEmpty(eventName))
            {
                Debug.LogWarning("WwiseEventLinks: no Wwise event linked to the context " + _contextKey + " of " + _holder);
                return;
            }
            // Contextual events are always posted on the global object, never on the holder.
            AkSoundEngine.PostEvent(eventName, GlobalEventObject);
        }

        /// <summary>
        /// The link of a sound a dialog names ("Alert" or "DialogTriggeredSoundAlert", case ignored), null if none.
        /// </summary>
        public static WwiseEventLinkNames? GetDialogTriggeredSoundKeyFromString(string _soundKey)
        {
            if (!string.IsNullOrEmpty(_soundKey))
            {
                // Only links whose names start with the prefix are matched, against the full name
                // or the part after the prefix, ignoring case. Example: " alert" matches
                // DialogTriggeredSoundAlert.
                string soundKey = _soundKey.Trim();
                foreach (WwiseEventLinkNames linkName in Enum.GetValues(typeof(WwiseEventLinkNames)))
                {
                    string name = linkName.ToString();
                    if (name.StartsWith(DIALOG_TRIGGERED_SOUND_PREFIX, StringComparison.Ordinal)
                        && (string.Equals(name, soundKey, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(name.Substring(DIALOG_TRIGGERED_SOUND_PREFIX.Length), soundKey, StringComparison.OrdinalIgnoreCase)))
                    {
                        return linkName;
                    }
                }
            }
            // A null or empty key also logs this warning.
            Debug.LogWarning("WwiseEventLinks: no dialog sound named " + _soundKey);
            return null;
        }

        /// <summary>
        /// Posts the event linked to _linkName and returns its playing id (0 when nothing was posted).
        /// </summary>
        internal static uint PostNamedLink(WwiseEventLinkNames _linkName, GameObject _gameObject)
        {
            LoadLinks();
            string eventName;
            // A missing key and an empty event name both count as unlinked.
            if (!namedLinks.TryGetValue(_linkName.ToString(), out eventName) || string.IsNullOrEmpty(eventName))
            {
                Debug.LogWarning("WwiseEventLinks: no Wwise event linked to " + _linkName);
                return 0;
            }
            // A destroyed object compares equal to null, so it falls back to the global object
            // too.
            return AkSoundEngine.PostEvent(eventName, _gameObject != null ? _gameObject : GlobalEventObject);
        }

        // The object the events of no particular object are posted on.
        private static GameObject GlobalEventObject
        {
            get
            {
                // Recreated if it was destroyed. DontDestroyOnLoad keeps it alive across scene
                // loads.
                if (globalEventObject == null)
                {
                    globalEventObject = new GameObject("[Wwise Global Events]");
                    UnityEngine.Object.DontDestroyOnLoad(globalEventObject);
                }
                return globalEventObject;
            }
        }

        private static void LoadLinks()
        {
            // Loads only once. If the table is missing or unreadable, the dictionaries stay empty
            // and every post logs a warning.
            if (namedLinks != null)
            {
                return;
            }
            // Both dictionaries are created before any check, so lookups never meet null.
            namedLinks = new Dictionary<string, string>();
            contextualLinks = new Dictionary<string, string>();

            TextAsset linksAsset = Resources.Load<TextAsset>(LINKS_RESOURCE_PATH);
            if (linksAsset == null)
            {
                Debug.LogWarning("WwiseEventLinks: the link table " + LINKS_RESOURCE_PATH + " was not found, no sound will be posted");
                return;
            }
            // MiniJSON returns a Dictionary<string, object> for a JSON object; any other root
            // gives null here.
            Dictionary<string, object> table = Json.Deserialize(linksAsset.text) as Dictionary<string, object>;
            if (table == null)
            {
                Debug.LogWarning("WwiseEventLinks: the link table " + LINKS_RESOURCE_PATH + " could not be read");
                return;
            }
            ReadLinks(table, NAMED_LINKS_KEY, namedLinks);
            ReadLinks(table, CONTEXTUAL_LINKS_KEY, contextualLinks);
        }

        private static void ReadLinks(Dictionary<string, object> _table, string _sectionKey, Dictionary<string, string> _links)
        {
            object section;
            // A section that is missing or not an object is skipped.
            if (_table.TryGetValue(_sectionKey, out section) && section is Dictionary<string, object>)
            {
                foreach (KeyValuePair<string, object> link in (Dictionary<string, object>)section)
                {
                    // Non-string values are stored as null and later count as unlinked.
                    _links[link.Key] = link.Value as string;
                }
            }
        }
    }
}

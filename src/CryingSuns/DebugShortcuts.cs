/*
 * Installs debug hot-keys that are polled every frame once the component exists. Awake builds the
 * shortcut table, and Update fires each shortcut whose key chord completes this frame. The actions
 * toggle fast-forward, the shortcut list or configuration cheats. Only one instance lives at a
 * time: it is held in a static field and carried across scenes by InitDebug. The visual flag is
 * static, so it holds even before the instance exists, and the list panel is looked up lazily in
 * whatever scene is loaded. Fast-forward saves the time scale it replaces and puts it back when
 * stopped, forbidden or disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns
{
    /// <summary>
    /// The debug hot-keys (Control + a key, see Shortcut). Off unless debug is activated: InitDebug creates the one instance, kept
    /// across scenes, only when the configuration allows the debug shortcuts; disabling it turns the hot-keys off.
    /// The shortcuts are listed in the scene's DebugShortcutList, if there is one, while the extra texts are visible.
    /// </summary>
    public class DebugShortcuts : MonoBehaviour
    {
        /// <summary>
        /// Category labels passed to each Shortcut; the show-or-hide-list shortcut uses an empty
        /// category instead.
        /// </summary>
        private const string CATEGORY_TIME = "Time";
        private const string CATEGORY_CHEATS = "Cheats";

        /// <summary>
        /// Time.timeScale applied while fast-forwarding; 5 runs game time five times faster than
        /// real time.
        /// </summary>
        [SerializeField]
        private float fastForwardTimeScale = 5f;

        /// <summary>
        /// Set by Awake and cleared by OnDestroy; HasInstance, IsActive and InitDebug all read it.
        /// </summary>
        private static DebugShortcuts instance;
        /// <summary>
        /// Static so the choice holds whether or not an instance exists; it starts true, but the
        /// list still needs shortcutListShown to appear.
        /// </summary>
        private static bool isVisualActive = true;

        private readonly List<Shortcut> shortcuts = new List<Shortcut>();
        private DebugShortcutList shortcutListUI;
        private bool shortcutListShown;
        private bool fastForwardAllowed = true;
        private bool isFastForwarding;
        /// <summary>
        /// Scale saved when fast-forward starts and restored by StopFastForward, e.g. 1 saved, 5
        /// set, then 1 put back.
        /// </summary>
        private float timeScaleBeforeFastForward = 1f;

        public static DebugShortcuts Instance
        {
            get { return instance; }
        }

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        /// <summary>True while the debug hot-keys are on.</summary>
        public static bool IsActive
        {
            // False both before InitDebug has created the instance and while that instance is
            // disabled.
            get { return HasInstance && instance.enabled; }
        }

        /// <summary>Whether the debug texts (shortcut list, build manifest) may be shown.</summary>
        public static bool IsVisualActive
        {
            get { return isVisualActive; }
            set
            {
                isVisualActive = value;
                // Both refreshes are guarded because either object may not exist yet; the list
                // panel shows only when this flag and shortcutListShown are both true.
                if (HasInstance)
                {
                    instance.RefreshShortcutList();
                }
                if (BuildManifest.Instance != null)
                {
                    BuildManifest.Instance.RefreshText();
                }
            }
        }

        /// <summary>Turns the debug hot-keys on if the configuration allows them (once; later calls do nothing).</summary>
        public static void InitDebug()
        {
            // A call after creation returns here, so at most one holder object is made.
            if (HasInstance)
            {
                return;
            }

            Configuration configuration = GameConfig.Configuration;
            if (configuration == null || !configuration.AllowDebugShortcuts)
            {
                return;
            }

            // The holder survives scene loads; AddComponent runs Awake at once, which registers
            // the instance.
            GameObject holder = new GameObject("[Debug Shortcuts]");
            DontDestroyOnLoad(holder);
            holder.AddComponent<DebugShortcuts>();
        }

        /// <summary>Allows the fast-forward hot-key again.</summary>
        public void ActivateFastForward()
        {
            fastForwardAllowed = true;
        }

        /// <summary>Forbids the fast-forward hot-key, and goes back to normal speed if it was fast-forwarding.</summary>
        public void DeactivateFastForward()
        {
            fastForwardAllowed = false;
            // Stopping right away means that forbidding fast-forward also restores the saved time
            // scale.
            StopFastForward();
        }

        private void Awake()
        {
            // A duplicate removes only its own component and leaves the existing instance in
            // charge.
            if (HasInstance && instance != this)
            {
                Destroy(this);
                return;
            }
            instance = this;

            // The last key of each chord is the trigger; LeftControl must already be held when
            // that key goes down.
            shortcuts.Add(new Shortcut("", "Show or hide the shortcuts", ToggleShortcutList, KeyCode.LeftControl, KeyCode.Alpha0));
            shortcuts.Add(new Shortcut(CATEGORY_TIME, "Fast forward", ToggleFastForward, KeyCode.LeftControl, KeyCode.Space));
            // Configuration toggles go through ChangeDebugSetting; the event-selection shortcut
            // below flips its flag directly, without that step.
            shortcuts.Add(new Shortcut(CATEGORY_CHEATS, "Invincible player",
                () => ChangeDebugSetting(() => GameConfig.Configuration.ToggleInvincibility(true)), KeyCode.LeftControl, KeyCode.Alpha1));
            shortcuts.Add(new Shortcut(CATEGORY_CHEATS, "Invincible units",
                () => ChangeDebugSetting(() => GameConfig.Configuration.ToggleInvincibility(false)), KeyCode.LeftControl, KeyCode.Alpha2));
            shortcuts.Add(new Shortcut(CATEGORY_CHEATS, "Navigation teleport",
                () => ChangeDebugSetting(() => GameConfig.Configuration.ToggleNavTeleport()), KeyCode.LeftControl, KeyCode.Alpha3));
            shortcuts.Add(new Shortcut(CATEGORY_CHEATS, "Hangar overflow",
                () => ChangeDebugSetting(() => GameConfig.Configuration.ToggleHangarOverflowAllowed()), KeyCode.LeftControl, KeyCode.Alpha4));
            shortcuts.Add(new Shortcut(CATEGORY_CHEATS, "Event selection",
                () => GameConfig.Configuration.DebugEventSelectionIsVisible = !GameConfig.Configuration.DebugEventSelectionIsVisible,
                KeyCode.LeftControl, KeyCode.Alpha5));
        }

        private void Start()
        {
            RefreshShortcutList();
        }

        private void Update()
        {
            // Each triggered shortcut runs in the same frame, so several can fire if their last
            // keys go down together.
            foreach (Shortcut shortcut in shortcuts)
            {
                if (IsTriggered(shortcut))
                {
                    shortcut.action();
                }
            }
        }

        /// <summary>A shortcut triggers when its last key is pressed while the others are held.</summary>
        private static bool IsTriggered(Shortcut _shortcut)
        {
            KeyCode[] keyCodes = _shortcut.keyCodes;
            // Only the frame in which the last key goes down counts, so holding the chord fires
            // once, not every frame.
            if (keyCodes == null || keyCodes.Length == 0 || !Input.GetKeyDown(keyCodes[keyCodes.Length - 1]))
            {
                return false;
            }

            // The last key is included but is already known to be down; e.g. Control+Space fires
            // only if LeftControl is held as Space is pressed.
            foreach (KeyCode keyCode in keyCodes)
            {
                if (!Input.GetKey(keyCode))
                {
                    return false;
                }
            }
            return true;
        }

        private void OnDisable()
        {
            // Disabling the component turns off the hot-keys and puts back the time scale that
            // fast-forward replaced.
            StopFastForward();
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static field; a destroyed duplicate leaves
            // it alone.
            if (instance == this)
            {
                instance = null;
            }
        }

        private void ToggleShortcutList()
        {
            shortcutListShown = !shortcutListShown;
            RefreshShortcutList();
        }

        private void RefreshShortcutList()
        {
            // Unity's null check is also true for a panel destroyed with its scene, so a new
            // scene's panel is found and filled here.
            if (shortcutListUI == null)
            {
                shortcutListUI = FindObjectOfType<DebugShortcutList>();
                if (shortcutListUI == null)
                {
                    return;
                }
                // The panel gets the shortcut table only once, when it is found; later calls just
                // show or hide it.
                shortcutListUI.InitShortcutList(shortcuts);
            }
            shortcutListUI.gameObject.SetActive(isVisualActive && shortcutListShown);
        }

        private void ToggleFastForward()
        {
            // Stopping is always allowed; only starting needs fastForwardAllowed.
            if (isFastForwarding)
            {
                StopFastForward();
            }
            else if (fastForwardAllowed)
            {
                // Saved on each start, so whatever scale was in use just before is the one
                // restored.
                timeScaleBeforeFastForward = Time.timeScale;
                Time.timeScale = fastForwardTimeScale;
                isFastForwarding = true;
            }
        }

        private void StopFastForward()
        {
            // Does nothing when not fast-forwarding, so OnDisable and DeactivateFastForward can
            // call it at any time.
            if (isFastForwarding)
            {
                Time.timeScale = timeScaleBeforeFastForward;
                isFastForwarding = false;
            }
        }

        /// <summary>The configuration's debug toggles refresh the build manifest: make sure there is one.</summary>
        private void ChangeDebugSetting(System.Action _toggle)
        {
            // The manifest is added to this holder object, which survives scene loads, before the
            // toggle runs.
            if (BuildManifest.Instance == null)
            {
                gameObject.AddComponent<BuildManifest>();
            }
            _toggle();
        }
    }
}

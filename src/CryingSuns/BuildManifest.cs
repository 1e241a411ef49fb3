/*
 * A text showing the version id, followed by one line for each debug option set in the game
 * configuration while debug shortcuts are active. The live instance is reachable through the
 * static Instance, and calling RefreshText rebuilds the text and its visibility from the current
 * settings.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace CryingSuns
{
    /// <summary>
    /// The text that tells which build is running and, while the debug shortcuts are on, which debug settings are set.
    /// It is one of the extra texts that the options can hide.
    /// </summary>
    public class BuildManifest : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text manifestText;

        public static BuildManifest Instance { get; private set; }

        private void Awake()
        {
            // A later Awake replaces the instance. OnDestroy clears it only while it still points
            // here, so destroying an older copy leaves the newer one registered.
            Instance = this;
            if (manifestText == null)
            {
                // Falls back to a text component on the same object. If there is none, RefreshText
                // does nothing.
                manifestText = GetComponent<TMP_Text>();
            }
            RefreshText();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void RefreshText()
        {
            if (manifestText == null)
            {
                return;
            }

            StringBuilder text = new StringBuilder(GlobalGameSettings.VersionId);
            Configuration configuration = GameConfig.Configuration;
            // The debug lines need both active shortcuts and a loaded configuration; otherwise
            // only the version id is shown.
            if (DebugShortcuts.IsActive && configuration != null)
            {
                if (configuration.AllowNavTeleport)
                {
                    text.Append("\nNavigation teleport");
                }
                if (configuration.HangarOverflowAllowed)
                {
                    text.Append("\nHangar overflow allowed");
                }
                if (configuration.InvinciblePlayer)
                {
                    text.Append("\nInvincible player");
                }
                if (configuration.InvincibleHCOs)
                {
                    text.Append("\nInvincible units");
                }
            }

            manifestText.text = text.ToString();
            // Visibility follows IsVisualActive, which is separate from the IsActive check that
            // gates the debug lines; the text is built either way.
            manifestText.enabled = DebugShortcuts.IsVisualActive;
        }
    }
}

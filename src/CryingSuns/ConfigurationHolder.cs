/*
 * Gives static access to the game Configuration held by a ConfigurationHolder component in the
 * scene. Config finds and caches the first holder on demand with FindObjectOfType and logs a
 * warning when no holder or no config is found. Awake removes extra holders so the cached one
 * stays the only source.
 */
using UnityEngine;

namespace CryingSuns
{
    /// <summary>
    /// Host the config object of the game
    /// </summary>
    public class ConfigurationHolder : MonoBehaviour
    {
        public Configuration GameConfig => gameConfig;
        [SerializeField]
        private Configuration gameConfig = null;

        #region static access
        private static ConfigurationHolder holder = null;

        public static Configuration Config
        {
            get
            {
                Configuration config = null;
                if (!holder)
                {
                    holder = FindObjectOfType<ConfigurationHolder>();
                    if (!holder)
                    {
                        Debug.LogWarning("Unable to find ConfigurationHolder in the scene");
                    }
                    else
                    {
                        if (!holder.GameConfig)
                        {
                            Debug.LogWarning("GameConfig not set in ConfigurationHolder");
                        }
                    }
                }
                if (holder)
                {
                    config = holder.GameConfig;
                }
                return config;
            }
        }

        private void Awake()
        {
            // Reading Config first fills the cache. If the cached holder's config is unset, the
            // check fails and no duplicate is removed. Destroy(this) removes only this component,
            // not its GameObject.
            if (Config)
            {
                if (holder != this)
                {
                    Destroy(this);
                }
            }
        }
        #endregion
    }
}

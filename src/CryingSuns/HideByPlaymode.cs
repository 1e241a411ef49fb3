using UnityEngine;

namespace CryingSuns
{
    public class HideByPlaymode : MonoBehaviour
    {
        #region Variables Declaration

        /// <summary>
        /// Play mode used to make the object visible or not.
        /// </summary>
        [SerializeField]
        PlayMode playMode;

        #endregion Variables Declaration

        #region Behaviour Functions

        void Start()
        {
            // Hides the object when the configured play mode matches; checked only once, so later
            // changes aren't applied.
            this.gameObject.SetActive(!(GameConfig.Configuration.PlayMode == this.playMode));
        }
        #endregion Behaviour Functions
    }
}

using UnityEngine;

namespace CryingSuns.Tools.Audio
{
    /// <summary>
    /// Plays its linked Wwise event on its object while it is enabled: posted when enabled, stopped when disabled.
    /// </summary>
    public class WwiseEventBehaviour : MonoBehaviour
    {
        [SerializeField]
        private WwiseEventLinkNames eventLink;

        /// <summary>
        /// 0 means nothing is playing, which PostNamedLink also returns when it posts nothing.
        /// </summary>
        private uint playingId;

        private void OnEnable()
        {
            this.playingId = WwiseEventLinks.PostNamedLink(this.eventLink, this.gameObject);
        }

        private void OnDisable()
        {
            if (this.playingId != 0)
            {
                AkSoundEngine.StopPlayingID(this.playingId);
                this.playingId = 0;
            }
        }
    }
}

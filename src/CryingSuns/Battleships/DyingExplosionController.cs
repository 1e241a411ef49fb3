/*
 * Plays the dying-explosion sound through its named Wwise link. The death animation calls
 * DyingExplosion as an animation event.
 */
using UnityEngine;
using CryingSuns.Tools.Audio;

namespace CryingSuns.Battleships
{
    public class DyingExplosionController : MonoBehaviour
    {
        public void DyingExplosion()
        {
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Battleship_Dying_Explosion);
        }
    }
}

/*
 * An empty component; DisallowMultipleComponent allows at most one per GameObject.
 */
using UnityEngine;

namespace CryingSuns.PlatformConnectors
{
    [DisallowMultipleComponent]
    public class SteamManager : MonoBehaviour {
        
    }
}

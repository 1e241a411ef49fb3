// Stand-in for Unity's Mask, written from this project's calls: a marker of the area its children show in.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Mask : UIBehaviour
    {
    }
}

// Stand-in for Unity's StandaloneInputModule, written from this project's calls (the host and tests send pointer events through EventSystem's stand-in Hover and Click).
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : UIBehaviour
    {
    }
}

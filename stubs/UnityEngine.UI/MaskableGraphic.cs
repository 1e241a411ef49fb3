// Stand-in for Unity's MaskableGraphic, written from this project's calls.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}

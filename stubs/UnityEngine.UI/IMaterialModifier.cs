// Stand-in for Unity's IMaterialModifier, written from this project's calls.
namespace UnityEngine.UI
{
    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }
}

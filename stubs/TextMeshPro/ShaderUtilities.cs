// Stand-in for TextMeshPro's ShaderUtilities, written from this project's calls: the ids of the text shaders' properties.
using UnityEngine;

namespace TMPro
{
    public static class ShaderUtilities
    {
        public static readonly int ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
    }
}

// Stand-in for TextMeshPro's TMP_FontAsset, written from this project's calls: a font and the fonts it falls back on.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> m_FallbackFontAssetTable = new List<TMP_FontAsset>();
    }
}

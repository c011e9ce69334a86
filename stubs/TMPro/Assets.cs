// Stand-in for TextMeshPro: font and sprite asset classes (held values).
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract partial class TMP_Asset : ScriptableObject
    {
    }

    public partial class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
    }
}

// Stand-in for TextMeshPro: font and sprite asset classes (held values).
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract partial class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
        public int materialHashCode;
    }

    public partial class TMP_FontAsset : TMP_Asset
    {
        public Texture2D atlas;
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();

        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            var asset = CreateInstance<TMP_FontAsset>();
            asset.name = font != null ? font.name : "Font Asset";
            return asset;
        }

        public bool HasCharacter(char character)
        {
            return true;
        }

        public bool HasCharacters(string text)
        {
            return true;
        }
    }

    public partial class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;
        public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>();
    }
}

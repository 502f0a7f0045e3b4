/* Stand-in for UnityEngine.TextCore.Text.FontAsset: a font asset loaded with Resources.Load
   (from a `.asset` or `.json` file) that keeps a list of fallback font assets. */
using System.Collections.Generic;

namespace UnityEngine.TextCore.Text
{
    public class FontAsset : ScriptableObject
    {
        [SerializeField] List<FontAsset> m_FallbackFontAssetTable;

        public List<FontAsset> fallbackFontAssetTable
        {
            get => m_FallbackFontAssetTable;
            set => m_FallbackFontAssetTable = value;
        }
    }
}

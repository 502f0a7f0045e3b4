/*
 * The KO boomerang finisher's shared art. GlowTex is a soft white radial glow made once in code
 * (alpha falling from the centre to the rim) that the finishers use for their flashes.
 */
using UnityEngine;

namespace NewUI
{
    public static class KOBoomerang
    {
        const int GlowSize = 64;
        static Texture2D glow;

        public static Texture2D GlowTex()
        {
            if (glow) return glow;
            var px = new Color32[GlowSize * GlowSize];
            float half = GlowSize * 0.5f;
            for (int y = 0; y < GlowSize; y++)
                for (int x = 0; x < GlowSize; x++)
                {
                    // Distance from the centre as 0..1 of the radius; the alpha eases out to 0 at the rim.
                    float d = Mathf.Clamp01(new Vector2(x + 0.5f - half, y + 0.5f - half).magnitude / half);
                    px[y * GlowSize + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(255f * (1f - d) * (1f - d)));
                }
            glow = new Texture2D(GlowSize, GlowSize, TextureFormat.RGBA32, false) { name = "KOGlow", wrapMode = TextureWrapMode.Clamp };
            glow.SetPixels32(px);
            glow.Apply();
            return glow;
        }
    }
}

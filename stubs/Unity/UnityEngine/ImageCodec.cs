/* Stand-in for the engine's image decoding behind Resources.Load, DownloadHandlerTexture and the GIF
   decoder: decodes PNG/JPEG/GIF (first frame) bytes with SkiaSharp into Unity's pixel layout (bottom
   row first). */
using System;
using SkiaSharp;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        // A readable Texture2D with the image's size and pixels, or null when the bytes are no image.
        public static Texture2D Decode(byte[] bytes)
        {
            return TryDecode(bytes, out int width, out int height, out Color32[] pixels)
                ? ToTexture(width, height, pixels, false)
                : null;
        }

        // Pixel decode only; safe on a worker thread (the Texture2D is made later, on the main thread).
        internal static bool TryDecode(byte[] bytes, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (bytes == null || bytes.Length == 0) return false;
            using (SKCodec codec = SKCodec.Create(new SKMemoryStream(bytes)))
            {
                if (codec == null) return false;
                SKImageInfo info = new SKImageInfo(codec.Info.Width, codec.Info.Height,
                    SKColorType.Rgba8888, SKAlphaType.Unpremul);
                if (info.Width <= 0 || info.Height <= 0) return false;
                using (SKBitmap bitmap = new SKBitmap(info))
                {
                    SKCodecResult result = codec.GetPixels(info, bitmap.GetPixels());
                    if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput) return false;
                    width = info.Width;
                    height = info.Height;
                    pixels = ToColors(bitmap);
                    return true;
                }
            }
        }

        internal static Texture2D ToTexture(int width, int height, Color32[] pixels, bool mipChain)
        {
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, mipChain);
            tex.SetPixels32(pixels);
            tex.Apply(mipChain, false);
            return tex;
        }

        // RGBA8888 rows (top first) to Color32 rows bottom first, as a Texture2D stores them.
        internal static Color32[] ToColors(SKBitmap bitmap)
        {
            int w = bitmap.Width, h = bitmap.Height, stride = bitmap.RowBytes;
            ReadOnlySpan<byte> src = bitmap.GetPixelSpan();
            Color32[] colors = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int s = y * stride, d = (h - 1 - y) * w;
                for (int x = 0; x < w; x++, s += 4)
                {
                    colors[d + x] = new Color32(src[s], src[s + 1], src[s + 2], src[s + 3]);
                }
            }
            return colors;
        }
    }
}

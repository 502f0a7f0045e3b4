/* Stand-in for the ThreeDISevenZeroR.UnityGifDecoder.Model types: the stream header and a decoded frame. */
using UnityEngine;

namespace ThreeDISevenZeroR.UnityGifDecoder.Model
{
    public class GifHeader
    {
        public int width;
        public int height;
    }

    public class GifImage
    {
        public Color32[] colors;
        private readonly int delayMs;

        internal GifImage(Color32[] colors, int delayMs)
        {
            this.colors = colors;
            this.delayMs = delayMs;
        }

        // Frame delay in seconds; 0 or 10 ms (or unknown) plays at 0.1 s, as browsers do.
        public float SafeDelaySeconds
        {
            get { return delayMs <= 10 ? 0.1f : delayMs / 1000f; }
        }
    }
}

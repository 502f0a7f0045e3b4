/*
 * GifImage decodes a multi-frame GIF into sprites on its UI Image, plays them and caches the set.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GifImageTests : EngineTest
{
    [Fact]
    public void DecodesPlaysAndCachesTheFrames()
    {
        byte[] bytes = File.ReadAllBytes(RepoPath("stubs", "GameServer", "files", "anim.gif"));
        var go = new GameObject("gif", typeof(RectTransform), typeof(Image));
        Image image = go.GetComponent<Image>();
        GifImage gif = go.AddComponent<GifImage>();
        int ready = 0;
        gif.OnReady += () => ready++;
        gif.SetSourceUrl("https://cdn.game.test/anim.gif");
        gif.DecodeGif(bytes);

        Assert.True(EngineHost.RunUntil(() => GifCache.TryGet("https://cdn.game.test/anim.gif", out _, out _), 200));
        Assert.True(GifCache.TryGet("https://cdn.game.test/anim.gif", out List<Sprite> frames, out List<float> delays));
        Assert.Equal(1, ready);
        Assert.Equal(3, gif.FrameCount);
        Assert.Equal(3, delays.Count);
        Assert.All(delays, d => Assert.True(d > 0f));
        Assert.Equal(32, frames[0].texture.width);

        var shown = new HashSet<Sprite>();
        for (int i = 0; i < 200; i++)
        {
            EngineHost.Step();
            shown.Add(image.sprite);
        }
        Assert.Equal(3, shown.Count);

        var other = new GameObject("copy", typeof(Image)).AddComponent<GifImage>();
        other.UseSharedFrames(frames, delays);
        Assert.Same(frames[0], other.CurrentSprite);

        // A new decode, or destroying the widget, while a set is still decoding frees that set's
        // textures; the cached set stays.
        gif.DecodeGif(bytes);              // all frames read, not yet cached until the next frame
        Sprite partial = gif.CurrentSprite;
        gif.DecodeGif(bytes);
        Assert.True(partial.texture == null);
        Assert.True(frames[0].texture != null);
        partial = gif.CurrentSprite;
        Object.Destroy(go);
        Assert.True(partial.texture == null);
    }
}

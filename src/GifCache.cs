/*
 * Keeps decoded GIF frame sets by source URL, shared by reference, so a GIF shown again can use
 * them without decoding (GifImage.UseSharedFrames).
 */
using System.Collections.Generic;
using UnityEngine;

public static class GifCache
{
    static readonly Dictionary<string, KeyValuePair<List<Sprite>, List<float>>> sets = new Dictionary<string, KeyValuePair<List<Sprite>, List<float>>>();

    public static void Store(string url, List<Sprite> frames, List<float> delays)
    {
        if (url == null) return;
        sets[url] = new KeyValuePair<List<Sprite>, List<float>>(frames, delays);
    }

    public static bool TryGet(string url, out List<Sprite> frames, out List<float> delays)
    {
        frames = null;
        delays = null;
        if (url == null || !sets.TryGetValue(url, out var set)) return false;
        frames = set.Key;
        delays = set.Value;
        return true;
    }
}

/*
 * Textures by URL: one download for all waiters, then the memory and disk tiers, and character
 * pictures from the local bundle folder.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks TextureAPI's tiers against the server's file request counter. A URL is downloaded once
/// and then served from memory or, after the memory cache is cleared, from disk. Character pictures
/// come from the local bundle folder only when the card's timestamp is older than the bundle's.
/// </summary>
public class TextureApiTests : ServerTest
{
    [Fact]
    public void DownloadsOnceThenServesFromMemoryAndDisk()
    {
        string url = Server.BaseUrl + "files/avatar.png";
        GameObject caller = new GameObject("caller");
        Texture first = null, second = null, gone = null;
        TextureAPI.LoadTexture(caller, url, t => first = t);
        TextureAPI.LoadTexture(caller, url, t => second = t);
        // A load with an empty URL and its own caller never calls its callback, as checked further
        // on.
        TextureAPI.LoadTexture(new GameObject("gone"), "", t => gone = t);
        Assert.True(EngineHost.RunUntil(() => first != null && second != null));
        Assert.Same(first, second);
        Assert.Equal(64, first.width);
        Assert.Equal(48, first.height);
        // Both waiters on the same URL share one download, so the server counts a single file
        // request and both receive the same texture.
        Assert.Equal(1, Server.FileRequests);

        Texture fromMemory = null;
        TextureAPI.LoadTexture(caller, url, t => fromMemory = t);
        // A memory hit calls back at once, with no engine step needed.
        Assert.Same(first, fromMemory);

        TextureAPI.ClearCache();
        Texture fromDisk = null;
        TextureAPI.LoadTexture(caller, url, t => fromDisk = t);
        Assert.True(EngineHost.RunUntil(() => fromDisk != null));
        // After the memory cache is cleared, the load builds a new texture of the same size from
        // disk, and no further request reaches the server.
        Assert.NotSame(first, fromDisk);
        Assert.Equal(64, fromDisk.width);
        Assert.Equal(1, Server.FileRequests);
        Assert.Null(gone);

        Object.Destroy(caller);
        TextureAPI.ClearCache();
        Texture late = null;
        TextureAPI.LoadTexture(caller, url, t => late = t);
        EngineHost.Run(20);
        // Once the caller is destroyed, its callback is not called, even after 20 steps.
        Assert.Null(late);
    }

    [Fact]
    public void AFullMemoryCacheDropsTheOldestTextureAndKeepsTheNewest()
    {
        TextureAPI.ClearCache();
        GameObject caller = new GameObject("caller");
        Texture last = null;
        // Loads 102 distinct URLs, i from 0 to 101, one at a time, so the memory cache has to
        // evict.
        for (int i = 0; i <= 101; i++)
        {
            Texture loaded = null;
            TextureAPI.LoadTexture(caller, Server.BaseUrl + "files/avatar.png?i=" + i, t => loaded = t);
            Assert.True(EngineHost.RunUntil(() => loaded != null));
            last = loaded;
        }
        Texture newest = null, oldest = null;
        TextureAPI.LoadTexture(caller, Server.BaseUrl + "files/avatar.png?i=101", t => newest = t);
        TextureAPI.LoadTexture(caller, Server.BaseUrl + "files/avatar.png?i=0", t => oldest = t);
        Assert.Same(last, newest);   // memory hits answer at once
        // The oldest URL does not answer at once, so it has left the memory cache, while the
        // newest is still there.
        Assert.Null(oldest);
    }

    [Fact]
    public void CharacterPicturesComeFromTheBundleWhenTheCardIsOlder()
    {
        string bundle = Path.Combine(Application.persistentDataPath, "AssetBundles", "Windows", "2015");
        Directory.CreateDirectory(bundle);
        File.Copy(RepoPath("Resources", "Emotes", "0.png"), Path.Combine(bundle, "kate.png"));
        GameObject caller = new GameObject("card");

        Texture old = null, updated = null, missing = null;
        // A timestamp older than TIMESTAMP_LAST_UPDATE uses the 64x64 bundle copy, an equal
        // timestamp downloads the file, and the missing bundle 2016 also falls back to the same
        // download, so the server still counts only one request.
        TextureAPI.LoadCharacterPictureTexture(caller, Server.BaseUrl + "files/kate.png", 2015, AssetBundleConfig.TIMESTAMP_LAST_UPDATE - 1, t => old = t);
        TextureAPI.LoadCharacterPictureTexture(caller, Server.BaseUrl + "files/avatar.png", 2015, AssetBundleConfig.TIMESTAMP_LAST_UPDATE, t => updated = t);
        TextureAPI.LoadCharacterPictureTexture(caller, Server.BaseUrl + "files/avatar.png", 2016, 0, t => missing = t);
        Assert.True(EngineHost.RunUntil(() => old != null && updated != null && missing != null));

        Assert.Equal(64, old.width);
        Assert.Equal(64, old.height);
        Assert.Equal(48, updated.height);
        Assert.Same(updated, missing);
        Assert.Equal(1, Server.FileRequests);
    }
}

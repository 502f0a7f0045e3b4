/*
 * The disk tier of TextureAPI: downloaded image bytes kept in a folder under the persistent data
 * path, one file per URL (named by the URL's hash).
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class ImageDiskCache
{
    static string Folder { get { return Path.Combine(Application.persistentDataPath, "images"); } }

    public static bool ShouldCache(string url)
    {
        return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
    }

    static string PathFor(string url)
    {
        return Path.Combine(Folder, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))));
    }

    public static string TryGet(string url)
    {
        string path = PathFor(url);
        return File.Exists(path) ? path : null;
    }

    public static string FileUri(string path)
    {
        return new Uri(path).AbsoluteUri;
    }

    public static void Invalidate(string url)
    {
        File.Delete(PathFor(url));
    }

    public static void Store(string url, byte[] bytes)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllBytes(PathFor(url), bytes);
    }
}

/*
 * Finds character pictures in the locally installed bundles: one folder per year under
 * AssetBundles/<platform folder> in the persistent data path, as AssetBundleConfig names them.
 * Calls back with the texture, or with null when the year has no bundle or the picture is not in
 * it.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundlesHandler
{
    public static void GetCharacterPictureFromBundle(string fileName, int year, Action<Texture2D> callback)
    {
        string path = Path.Combine(Application.persistentDataPath, "AssetBundles", AssetBundleConfig.GetCurrentPlatformAssetFolder(), year.ToString(), fileName);
        if (year < AssetBundleConfig.STARTING_YEAR || year > AssetBundleConfig.END_YEAR || !File.Exists(path))
        {
            callback(null);
            return;
        }
        Coroutines.FreeStart(Load(path, callback));
    }

    static IEnumerator Load(string path, Action<Texture2D> callback)
    {
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(ImageDiskCache.FileUri(path), DownloadedTextureParams.Default))
        {
            yield return request.SendWebRequest();
            callback(request.result == UnityWebRequest.Result.Success ? DownloadHandlerTexture.GetContent(request) : null);
        }
    }
}
